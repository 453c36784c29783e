/*
 * Offers a retry after a failed load. The target arrives in the "URL" extra, where "Login" stands
 * for the login screen and any other value is treated as a web-app URL. NoHistory keeps this
 * screen off the back stack.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using ClassLibraryAndroid.ClassActivity;
using System;

namespace Lanrora.ClassActivity
{
    [Activity(Theme = "@style/Theme.NoTitle", NoHistory = true)]
    public class ErrorConectionActivity : Activity
    {
        private Button tenta;
        private string urlRecarrega;
        private Auxiliar aux;

        private AuxiliarLib auxLib;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.ErroConectionLayout);

            tenta = FindViewById<Button>(Resource.Id.button_retentar);

            //Recebe a url, caso a página URL dê erro vai retornar no botão Tentar novamente emitir um toast que não 
            //encontrou alguma coisa e o autro botão literalmente não volta caso clique
            // A missing extra becomes the fallback text, which a retry would pass on to the
            // web-app screen as its URL.
            urlRecarrega = Intent.GetStringExtra("URL") ?? "Data not available";

            aux = new Auxiliar(this);
            auxLib = new AuxiliarLib(this);

            tenta.Click += (e, t) =>
            {
                Recarregar();
            };
        }

        /// <summary>
        /// Returns without acting while there is still no connection, so the user stays on this
        /// screen and can tap again. With a connection it opens login for "Login" or the web-app
        /// screen for any other value, then finishes.
        /// </summary>
        private void Recarregar()
        {
            try
            {
                if (!auxLib.ValidarConexao()) { return; }
                if (urlRecarrega == "Login") { aux.ChamarLogin(); }
                else { aux.ChamarWebApp(urlRecarrega); }
                Finish();

            }
            catch (ArgumentNullException e)
            {
                System.Console.WriteLine("Mensagem de erro não tratada: " + e);

            }

        }


    }
}
