/*
 * Helpers that act on a Context: the connection check, an OK dialog, and the special links of the
 * web content screen (dialer, PDF download and view, copy to the clipboard, maps, external app).
 */
using System;
using System.IO;
using System.Net.Http;
using System.Web;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Support.V4.Content;
using Android.Widget;
using Uri = Android.Net.Uri;

namespace ClassLibraryAndroid.ClassActivity
{
    /// <summary>
    /// LembrarSenhaLib and MainLib each create their own instance and also post through its shared
    /// http client.
    /// </summary>
    public class AuxiliarLib
    {
        /// <summary>
        /// Static, so every instance and the other library classes share one client instead of one
        /// per request.
        /// </summary>
        internal static readonly HttpClient http = new HttpClient();
        private const string APP_CONDOMINIO = "com.example.condominio";
        private readonly Context context;

        public AuxiliarLib(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// True only when an active network exists and is connected, whether or not the server
        /// answers.
        /// </summary>
        public bool ValidarConexao()
        {
            var connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
            var networkInfo = connectivityManager.ActiveNetworkInfo;
            return networkInfo != null && networkInfo.IsConnected;
        }

        /// <summary>
        /// The button's handler is empty, so tapping OK only closes the dialog; the method returns
        /// right after Show without waiting for it.
        /// </summary>
        public void MostrarMensagemOk(string titulo, string mensagem)
        {
            var alerta = new AlertDialog.Builder(context);
            alerta.SetTitle(titulo);
            alerta.SetMessage(mensagem);
            alerta.SetPositiveButton(ConstantesGlobal.OK, (senderAlert, args) => { });
            alerta.Create().Show();
        }

        public void ChamarTelefone(string url)
        {
            // ActionDial only opens the dialer with the number from the URL, such as
            // "tel:1133334444", and leaves placing the call to the user.
            context.StartActivity(new Intent(Intent.ActionDial, Uri.Parse(url)));
        }

        /// <summary>
        /// Downloads the PDF into the app's external Downloads folder and opens it with a viewer
        /// through the FileProvider.
        /// </summary>
        public async void ChamarPDF(string url)
        {
            // Async void, so callers cannot await it or see its failures; a relative URL, a failed
            // download or write, or no app to open the PDF all end in the error dialog.
            try
            {
                var pasta = context.GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads);
                var nome = Path.GetFileName(new System.Uri(url).AbsolutePath);
                // EndsWith is case-sensitive: "/docs/boleto" gives boleto.pdf, "/docs/x.pdf" stays
                // x.pdf and "/docs/X.PDF" becomes X.PDF.pdf; an existing file of that name is
                // overwritten.
                var arquivo = new Java.IO.File(Path.Combine(pasta.AbsolutePath, nome.EndsWith(".pdf") ? nome : nome + ".pdf"));
                File.WriteAllBytes(arquivo.AbsolutePath, await http.GetByteArrayAsync(url));
                var intent = new Intent(Intent.ActionView);
                intent.SetDataAndType(FileProvider.GetUriForFile(context, context.PackageName + ".fileprovider", arquivo), "application/pdf");
                // Lets the viewer app read the content URI, which it could not open otherwise.
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                context.StartActivity(intent);
            }
            catch (Exception)
            {
                MostrarMensagemOk(ConstantesGlobal.ERROR, ConstantesGlobal.ERROR_HTTP);
            }
        }

        public void CopiarBoletoUrl(string url)
        {
            // ParseQueryString decodes the value, so "?copy=1234%205678" copies "1234 5678".
            var codigo = HttpUtility.ParseQueryString(new System.Uri(url).Query)["copy"];
            var clipboard = (ClipboardManager)context.GetSystemService(Context.ClipboardService);
            clipboard.PrimaryClip = ClipData.NewPlainText("boleto", codigo);
            Toast.MakeText(context, "Linha digitável copiada", ToastLength.Short).Show();
        }

        public void ChamarMaps(string url)
        {
            var query = HttpUtility.ParseQueryString(new System.Uri(url).Query);
            // For "?latitude=-23.5&longitude=-46.6" this gives "geo:-23.5,-46.6?q=-23.5,-46.6";
            // the values are passed on unchecked.
            var coordenadas = query["latitude"] + "," + query["longitude"];
            context.StartActivity(new Intent(Intent.ActionView, Uri.Parse("geo:" + coordenadas + "?q=" + coordenadas)));
        }

        /// <summary>Opens the condominium app when it is installed, else its page in the store.</summary>
        public void ChamarIcondominio()
        {
            // Null when the package is not installed, and then the ?? opens the store page through
            // the market scheme instead.
            var intent = context.PackageManager.GetLaunchIntentForPackage(APP_CONDOMINIO);
            context.StartActivity(intent ?? new Intent(Intent.ActionView, Uri.Parse("market://details?id=" + APP_CONDOMINIO)));
        }
    }
}
