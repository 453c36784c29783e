/*
 * Hosts the sign-up web page in a WebView and connects its file inputs to the camera or the
 * gallery. The chrome client stores the page's callback in mUploadMessage and starts a camera or
 * picker activity with FILECHOOSER_RESULTCODE. OnActivityResult then turns the returned Intent, or
 * the photo file whose path is kept in the static pictureFilePath, into the Uri array for that
 * callback. The WebViewClient shows the shared static progress bar on each navigation and hides it
 * when a page finishes. On a lost connection or a load error it opens the error screen with the
 * URL and finishes this activity.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using ClassLibraryAndroid;
using ClassLibraryAndroid.ClassActivity;
using System;
using Android.Views.InputMethods;


namespace Lanrora.ClassActivity
{

    [Activity(Label = "Cadastre-se", Icon = "@drawable/vazio", Theme = "@style/CustomActionBarTheme")]
    public class CadastrarActivity : Activity
    {

        private WebView webView;
        private Auxiliar aux;
        /// <summary>
        /// Static so that the nested CadastrarWebView, which holds no reference to this activity's
        /// fields, can toggle it. It points at the view of the most recently created instance.
        /// </summary>
        private static ProgressBar progressBar;
        /// <summary>
        /// Set by OnShowFileChooser and answered in OnActivityResult. The page waits for an
        /// OnReceiveValue call for each chooser request.
        /// </summary>
        public IValueCallback mUploadMessage;
        /// <summary>
        /// Never assigned, so it keeps the default 0. The camera and gallery requests therefore
        /// both use request code 0, the same code as the storage permission request.
        /// </summary>
        private static int FILECHOOSER_RESULTCODE;
        /// <summary>
        /// Only getPictureFile sets this path and nothing here resets it. Once a photo has been
        /// taken, every later OnActivityResult builds a File from it.
        /// </summary>
        private static string pictureFilePath;

        public class CustomWebChromeClient : WebChromeClient
        {
            private AlertDialog.Builder alerta;
            private Dialog caixaAlerta;
            CadastrarActivity cadastrarActivity;

            public CustomWebChromeClient(CadastrarActivity activity)
            {
                cadastrarActivity = activity;
            }

            /// <summary>
            /// Checks the write-storage permission first. When it is denied, the method requests it
            /// and returns false, so this chooser request is dropped. Otherwise it keeps the
            /// callback and shows a non-cancelable dialog whose two buttons start either the camera
            /// or a gallery picker. Returning true tells the WebView that the callback will be
            /// answered.
            /// </summary>
            public override bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
            {

                var status = ContextCompat.CheckSelfPermission(cadastrarActivity, Manifest.Permission.WriteExternalStorage);
                if (status.ToString() == "Denied")
                {
                    ActivityCompat.RequestPermissions(cadastrarActivity, new string[] { Manifest.Permission.WriteExternalStorage }, 0);
                }

                if (status.ToString() == "Denied")
                {
                    return false;
                }
                cadastrarActivity.mUploadMessage = filePathCallback;

                alerta = new AlertDialog.Builder(cadastrarActivity);
                alerta.SetTitle("Enviar Imagem");
                alerta.SetMessage("Deseja enviar imagem da galeria ou tirar uma foto?");
                alerta.SetPositiveButton("Camera", (senderAlert, args) =>
                {

                    // The camera writes the full image to the FileProvider Uri given in
                    // ExtraOutput rather than returning it in the result Intent. That is why
                    // OnActivityResult falls back to the saved file when no data comes back.
                    var camIntent = new Intent(MediaStore.ActionImageCapture);
                    camIntent.PutExtra(MediaStore.ExtraFinishOnCompletion, true);
                    Java.IO.File photoFile = null;
                    try
                    {
                        photoFile = getPictureFile();

                    }
                    catch (Exception)
                    {

                        // If the file cannot be created, a toast is shown, the page's request is
                        // answered with null and the camera is never started.
                        Toast.MakeText(cadastrarActivity, "A foto não pode ser criada, tente novamente!", ToastLength.Short).Show();
                        cadastrarActivity.mUploadMessage.OnReceiveValue(null);
                        return;

                    }

                    // Continue only if the File was successfully created
                    if (photoFile != null)
                    {
                        Android.Net.Uri photoURI = FileProvider.GetUriForFile(cadastrarActivity, "com.Elberio.lanrora.fileprovider", photoFile);
                        camIntent.PutExtra(MediaStore.ExtraOutput, photoURI);
                        cadastrarActivity.StartActivityForResult(camIntent, FILECHOOSER_RESULTCODE);
                    }
                });
                alerta.SetNegativeButton("Galeria", (senderAlert, args) =>
                {
                    Intent i = new Intent(Intent.ActionGetContent);
                    i.PutExtra(Intent.ExtraAllowMultiple, true);
                    i.AddCategory(Intent.CategoryOpenable);
                    i.SetType("*/*");
                    cadastrarActivity.StartActivityForResult(Intent.CreateChooser(i, "File Chooser"), FILECHOOSER_RESULTCODE);
                });
                // Non-cancelable, so the dialog can only be closed with Camera or Galeria.
                alerta.SetCancelable(false);

                caixaAlerta = alerta.Create();
                caixaAlerta.Show();

                return true;
            }
            /// <summary>
            /// Produces a 14-digit string ordered from year down to second, so names built from it
            /// sort by creation time.
            /// </summary>
            private static string GetTimestamp(DateTime value)
            {
                return value.ToString("yyyyMMddHHmmss");
            }
            /// <summary>
            /// CreateTempFile inserts random characters between the IMG_ prefix and the .jpg
            /// suffix, so two photos taken in the same second still get distinct names. The file is
            /// placed in the app's external Pictures directory, and its absolute path is recorded
            /// for OnActivityResult.
            /// </summary>
            private Java.IO.File getPictureFile()
            {
                var timestamp = GetTimestamp(DateTime.Now);
                var pictureFile = "IMG_" + timestamp;
                var storageDir = cadastrarActivity.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);
                var picture = Java.IO.File.CreateTempFile(pictureFile, ".jpg", storageDir);
                pictureFilePath = picture.AbsolutePath;
                return picture;
            }

            public override void OnPermissionRequest(PermissionRequest request)
            {
                base.OnPermissionRequest(request);
            }
        }

        /// <summary>
        /// Configures the WebView before loading. It enables JavaScript, DOM storage, the database,
        /// automatic window opening and third-party cookies, and it clears the cache and history.
        /// The language resource string is appended to the sign-up URL. Only resource-not-found
        /// exceptions are caught, logged and rethrown.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                SetContentView(Resource.Layout.CadastrarLayout);


                webView = FindViewById<WebView>(Resource.Id.webViewCadastro);
                progressBar = FindViewById<ProgressBar>(Resource.Id.progress_circle_cadastrar);
                aux = new Auxiliar(this);

                Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                #region WebViewSettings
                webView.Settings.JavaScriptEnabled = true;
                //Necessario para o login do facebook
                webView.Settings.DatabaseEnabled = true;
                webView.Settings.DomStorageEnabled = true;
                webView.ClearCache(true);
                webView.ClearHistory();

                // Allow third party cookies
                webView.Settings.JavaScriptCanOpenWindowsAutomatically = true;
                var cookieManager = CookieManager.Instance;
                cookieManager.SetAcceptThirdPartyCookies(webView, true);
                webView.SetWebViewClient(new WebViewClient());
                // This call replaces the client set on the line above, so CadastrarWebView is the
                // one that handles navigation.
                webView.SetWebViewClient(new CadastrarWebView(this));
                webView.SetWebChromeClient(new CustomWebChromeClient(this));
                #endregion

                ActionBar.SetHomeButtonEnabled(true);
                ActionBar.SetDisplayHomeAsUpEnabled(true);

                //Habilita depuração do webview
                WebView.SetWebContentsDebuggingEnabled(true);

                webView.LoadUrl(ClassLibraryAndroid.ConstantesGlobal.URL_CADASTRAR + GetString(Resource.String.idioma));
            }
            catch (Android.Content.Res.Resources.NotFoundException e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Builds the Uri array the page expects. A cancel answers null. For the chooser code, no
        /// data plus a saved photo gives that photo's file Uri. ClipData gives one Uri per selected
        /// item, so 3 picks give a 3-element array. A single pick gives data.Data when the result
        /// is Ok.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            Java.IO.File picture = null;

            //Check if a picture was actually taken
            if (pictureFilePath != null)
            {
                // picture is built whenever any photo path has ever been recorded, even when this
                // result came from the gallery.
                picture = new Java.IO.File(pictureFilePath);

            }
            //Check if back was pressed
            if (resultCode == Result.Canceled)
            {
                //Return empty array
                mUploadMessage?.OnReceiveValue(null);
                picture = null;
                return;
            }
            //Check that the response is a good one
            if (requestCode == FILECHOOSER_RESULTCODE)
            {
                try
                {
                    Android.Net.Uri[] results = null;
                    if (mUploadMessage == null)
                    {
                        mUploadMessage.OnReceiveValue(null);
                        return;
                    }
                    //If there is not data, then we may have taken a photo
                    if (data == null && picture != null)
                    {
                        results = new Android.Net.Uri[] { Android.Net.Uri.FromFile(picture) };
                        mUploadMessage.OnReceiveValue(results);
                        picture = null;
                        return;
                    }
                    // Multiple selections come back in ClipData, while a single pick comes back in
                    // data.Data.
                    if (data.ClipData != null)
                    {
                        int count = data.ClipData.ItemCount;
                        results = new Android.Net.Uri[count];
                        for (int i = 0; i < count; ++i)
                        {
                            results[i] = data.ClipData.GetItemAt(i).Uri;

                        }
                    }
                    else
                    {
                        if (data.Data == null && picture != null)
                        {
                            results = new Android.Net.Uri[] { Android.Net.Uri.FromFile(picture) };
                            mUploadMessage.OnReceiveValue(results);
                            return;
                        }
                        results = data == null || resultCode != Result.Ok ? null : new Android.Net.Uri[] { data.Data };
                    }
                    mUploadMessage.OnReceiveValue(results);
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Eror OnActivityResult: " + e.Message);
                }
                // Clears the callback after the try block or a logged exception. The early returns
                // above skip this line and leave the callback set.
                mUploadMessage = null;
            }
        }

        /// <summary>
        /// Handles request code 0, the storage request made by OnShowFileChooser. When the first
        /// result is granted and the request carried a second entry, it passes that entry to
        /// AuxiliarLib.ChamarPDF; OnShowFileChooser asks with the permission alone. The file
        /// request itself was already refused with false.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            AuxiliarLib auxLib = new AuxiliarLib(this);

            if (requestCode == 0)
            {

                if (grantResults.Length > 0 &&
                    grantResults[0] == Permission.Granted && permissions.Length > 1)
                {

                    auxLib.ChamarPDF(permissions[1]);
                }

            }

            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }

        /// <summary>
        /// The action-bar home arrow and the Back key in OnKeyDown both open the login screen and
        /// finish this one, instead of returning through the back stack.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int id = item.ItemId;
            if (id == global::Android.Resource.Id.Home)
            {
                aux.ChamarLogin();
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                aux.ChamarLogin();
                Finish();
                return true;
            }
            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Sends each navigation through ValidacaoShouldAndStart. The Auxiliar and AuxiliarLib
        /// helpers are created lazily on first use.
        /// </summary>
        public class CadastrarWebView : WebViewClient
        {
            public Activity contextCadastrarActivity;
            private string urlInicial;
            private int primeiraVez;

            private Auxiliar aux;

            private AuxiliarLib auxLib;

            public CadastrarWebView(Activity contextCadastrarActivity)
            {
                this.contextCadastrarActivity = contextCadastrarActivity;
            }

            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                return ValidacaoShouldAndStart(view, url, null);
            }

            /// <summary>
            /// Runs the same check when a page starts, which also covers loads that
            /// ShouldOverrideUrlLoading does not see, such as the initial LoadUrl.
            /// </summary>
            public override void OnPageStarted(WebView view, string url, Bitmap favicon)
            {
                ValidacaoShouldAndStart(view, url, favicon);

            }

            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);
                progressBar.Visibility = ViewStates.Invisible;
            }

            /// <summary>
            /// Stops the load and hides the progress bar. It then passes the failing URL to the
            /// error screen, whose retry opens that URL in the web-app screen, and finishes
            /// sign-up.
            /// </summary>
            public override void OnReceivedError(WebView view, [GeneratedEnum] ClientError errorCode, string description, string failingUrl)
            {
                if (aux == null) { aux = new Auxiliar(contextCadastrarActivity); }
                view.StopLoading();
                progressBar.Visibility = ViewStates.Invisible;
                aux.ChamarErrorConexao(failingUrl);
                contextCadastrarActivity.Finish();

            }

            /// <summary>
            /// Without a connection, it stops loading, opens the error screen with the URL,
            /// finishes the activity and returns true. That value cancels the navigation when
            /// ShouldOverrideUrlLoading is the caller, while OnPageStarted ignores it. With a
            /// connection it returns false, so the WebView loads normally and the progress bar
            /// stays visible until OnPageFinished.
            /// </summary>
            public bool ValidacaoShouldAndStart(WebView view, string url, Bitmap favicon)
            {
                progressBar.Visibility = ViewStates.Visible;
                if (aux == null) { aux = new Auxiliar(contextCadastrarActivity); }

                if (auxLib == null) { auxLib = new AuxiliarLib(contextCadastrarActivity); }

                if (auxLib.ValidarConexao() == false)
                {
                    view.StopLoading();
                    aux.ChamarErrorConexao(url);
                    contextCadastrarActivity.Finish();
                    return true;

                }
                return false;
            }
        }
    }
}
