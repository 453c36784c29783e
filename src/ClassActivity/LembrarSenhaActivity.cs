/*
 * Collects an email and asks LembrarSenhaLib, passing the language resource, to send a password
 * reminder, with a progress bar shown while waiting. A result equal to
 * ConstantesGlobal.RECEBERA_EMAIL shows a success dialog whose OK opens login. A null result only
 * hides the bar. NoHistory keeps this screen off the back stack.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ClassLibraryAndroid;
using ClassLibraryAndroid.ClassActivity;
using System;
using System.Threading.Tasks;


namespace Lanrora.ClassActivity
{
    [Activity(Label = "Esqueceu sua Senha?", Icon = "@drawable/vazio", Theme = "@style/CustomActionBarTheme", NoHistory = true)]
    public class LembrarSenhaActivity : Activity
    {
        private Button btnEnvia;

        private EditText txEmail;
        private ProgressBar progressBar;
        private Auxiliar aux;
        /// <summary>
        /// Handed to the error screen as the retry target when showing the success message throws.
        /// </summary>
        private string login = "Login";


		protected override void OnCreate(Bundle savedInstanceState)
        {

            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ActivityLemrarLayout);

           
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            progressBar = FindViewById<ProgressBar>(Resource.Id.progress_circle_Lembrar);
           

            btnEnvia = FindViewById<Button>(Resource.Id.btn_envia);
            txEmail = FindViewById<EditText>(Resource.Id.txtEmailLembrar);
            aux = new Auxiliar(this);

            btnEnvia.Click += async (e, t) =>
            {
                await LembrarSenha();
            };

        }

        /// <summary>
        /// Only a null result or one equal to RECEBERA_EMAIL hides the progress bar. Any other
        /// string leaves the bar visible and shows nothing.
        /// </summary>
        private async Task LembrarSenha()
        {
            progressBar.Visibility = ViewStates.Visible;
            var auxLib = new LembrarSenhaLib(this);
            String email = txEmail.Text;

            string sucesso = await auxLib.LembrarSenha(email, this.GetString(Resource.String.idioma));
            if (sucesso == null) 
            {

                progressBar.Visibility = ViewStates.Gone;
                return;

            }
            try
            {
                if (sucesso == ConstantesGlobal.RECEBERA_EMAIL)
                {
                    // The same constant serves as both the expected result and the format string,
                    // with the email as its single argument.
                    string msg = String.Format(ConstantesGlobal.RECEBERA_EMAIL, email);
                    progressBar.Visibility = ViewStates.Gone;
                    aux.MostrarMensagemEmail(ClassLibraryAndroid.ConstantesGlobal.SUCESSO, msg);
                }
            }
            catch (Exception)
            {
                progressBar.Visibility = ViewStates.Gone;
                aux.ChamarErrorConexao(login);
                Finish();
            }

        }

        /// <summary>
        /// The home arrow, like the Back key below, opens the login screen and finishes this one.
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

    }

}
