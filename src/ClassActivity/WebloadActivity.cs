/*
 * The web-app screen: loads the "URL" extra in the Web layout's WebView. Its client checks the
 * connection and shows the loader when a page starts, hides it when the page finishes, opens the
 * error screen on a load error and the login screen for the portal root. A link to any page other
 * than /Home/Index opens in the web content screen. Back goes back in the WebView's history.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using ClassLibraryAndroid;
using ClassLibraryAndroid.ClassActivity;

namespace Lanrora.ClassActivity
{
    [Activity(Theme = "@style/Theme.NoTitle", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class WebloadActivity : Activity
    {
        private WebView webApp;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Web);
            webApp = FindViewById<WebView>(Resource.Id.webConteudo);
            webApp.Settings.JavaScriptEnabled = true;
            webApp.Settings.DomStorageEnabled = true;
            webApp.SetWebViewClient(new MyWebApp(this));
            webApp.LoadUrl(Intent.GetStringExtra("URL") ?? "Data not available");
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back && webApp.CanGoBack())
            {
                webApp.GoBack();
                return true;
            }
            return base.OnKeyDown(keyCode, e);
        }

        public class MyWebApp : WebViewClient
        {
            private static readonly string[] raizes = { ConstantesGlobal.URL_APP_HOST, ConstantesGlobal.URL_APP_HOST_DESENV, "http://m.portal.example/" };
            private readonly Activity contextWebloadActivity;
            private readonly Auxiliar aux;
            private readonly AuxiliarLib auxLib;

            public MyWebApp(Activity contextWebloadActivity)
            {
                this.contextWebloadActivity = contextWebloadActivity;
                aux = new Auxiliar(contextWebloadActivity);
                auxLib = new AuxiliarLib(contextWebloadActivity);
                aux.CriarLoad(contextWebloadActivity.GetDrawable(Resource.Color.branco), true);
            }

            //A raiz do portal volta para o login, sem conexão vai para a tela de erro
            private bool Sair(WebView view, string url)
            {
                if (System.Array.IndexOf(raizes, url) >= 0)
                {
                    view.StopLoading();
                    aux.ChamarLogin();
                }
                else if (!auxLib.ValidarConexao())
                {
                    view.StopLoading();
                    aux.ChamarErrorConexao(url);
                }
                else return false;
                aux.CriarLoad(null, false);
                contextWebloadActivity.Finish();
                return true;
            }

            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                if (Sair(view, url)) return true;
                if (url.Contains("/Home/Index")) return false;
                aux.ChamarWebConteudo(url);
                return true;
            }

            public override void OnPageStarted(WebView view, string url, Bitmap favicon)
            {
                if (!Sair(view, url)) aux.CriarLoad(null, true);
            }

            public override void OnPageFinished(WebView view, string url)
            {
                aux.CriarLoad(null, false);
            }

            public override void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
            {
                view.StopLoading();
                aux.CriarLoad(null, false);
                aux.ChamarErrorConexao(failingUrl);
                contextWebloadActivity.Finish();
            }
        }
    }
}
