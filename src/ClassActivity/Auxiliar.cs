/*
 * Wraps a Context to start the app's screens by Intent and to show dialogs. The error, web-app and
 * web-content screens receive their URL under the "URL" extra. CriarLoad keeps one ProgressDialog
 * in a public field, so a call with a drawable must create that dialog before later calls can show
 * or hide it. IsAppInstalled asks the PackageManager whether a package exists.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Net;
using ClassLibraryAndroid;
using ClassLibraryAndroid.ClassActivity;
namespace Lanrora.ClassActivity
{
    public class Auxiliar
    {
        /// <summary>
        /// Shared spinner dialog. It stays null until CriarLoad is first called with a non-null
        /// drawable.
        /// </summary>
        public ProgressDialog progresso;
        private AlertDialog.Builder alerta;
        private Dialog caixaAlerta;
        private ConnectivityManager connectivityManager;
        private Context context;

        public Auxiliar(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// The error screen reads this value back from the "URL" extra and uses it to choose where
        /// its retry button leads.
        /// </summary>
        public void ChamarErrorConexao(string url)
        {
            Intent intentNext = new Intent(context, typeof(ErrorConectionActivity));
            intentNext.PutExtra("URL", url);
            context.StartActivity(intentNext);
        }

        public void ChamarLogin()
        {
            Intent intentLogin = new Intent(context, typeof(MainActivity));
            context.StartActivity(intentLogin);
        }

        public void ChamarWebApp(string url)
        {
            Intent intentWebApp = new Intent(context, typeof(WebloadActivity));
            intentWebApp.PutExtra("URL", url);
            context.StartActivity(intentWebApp);
        }

        public void ChamarCadastrar()
        {
            Intent intentCadastrar = new Intent(context, typeof(CadastrarActivity));
            context.StartActivity(intentCadastrar);
        }

        public void ChamarWebConteudo(string url)
        {
            Intent intentWebConteudo = new Intent(context, typeof(WebConteudoActivity));
            intentWebConteudo.PutExtra("URL", url);
            context.StartActivity(intentWebConteudo);
        }

        public void ChamarLembrar()
        {
            Intent lembrarSenha = new Intent(context, typeof(LembrarSenhaActivity));
            context.StartActivity(lembrarSenha);
        }

        /// <summary>
        /// The arguments pick one of three modes. A non-null drawable only builds a non-cancelable
        /// spinner and does not show it, even when mostrar is true. A null drawable with mostrar
        /// true shows the spinner if it is hidden. Otherwise the spinner is dismissed if it is
        /// showing. For example, CriarLoad(d, true) followed by CriarLoad(null, true) builds the
        /// spinner and then shows it.
        /// </summary>
        public void CriarLoad(Drawable drawable, bool mostrar)
        {
            if (drawable != null)
            {
                progresso = new ProgressDialog(context, Resource.Style.CustomDialogTheme);
                progresso.Indeterminate = true;
                progresso.SetProgressStyle(ProgressDialogStyle.Spinner);
                progresso.SetIndeterminateDrawable(drawable);
                progresso.SetCancelable(false);
            }
            else if (mostrar && !progresso.IsShowing)
            {
                progresso.Show();
            }
            else if (progresso.IsShowing) { progresso.Dismiss(); }
        }

        public void MostrarMensagemEmail(string titulo, string mensagem)
        {
            alerta = new AlertDialog.Builder(context);
            alerta.SetTitle(titulo);
            alerta.SetMessage(mensagem);
            // OK closes the dialog and also opens the login screen.
            alerta.SetPositiveButton(ConstantesGlobal.OK, (senderAlert, args) =>
            {
                ChamarLogin();
            });
            caixaAlerta = alerta.Create();
            caixaAlerta.Show();
        }

        /// <summary>
        /// Returns true when GetPackageInfo finds the package and false when it throws
        /// NameNotFoundException. Any other exception reaches the caller.
        /// </summary>
        public bool IsAppInstalled(string packageName)
        {
            var pm = context.PackageManager;
            bool installed = false;
            try
            {
                pm.GetPackageInfo(packageName, PackageInfoFlags.Activities);
                installed = true;
            }
            catch (PackageManager.NameNotFoundException)
            {
                installed = false;
            }
            return installed;
        }
    }
}
