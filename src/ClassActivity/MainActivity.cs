/*
 * Runs the login screen: it binds the views, initialises Firebase and, unless storage permission
 * is reported as denied, starts an automatic login; the login button or the keyboard's Done action
 * start a manual login. Both login paths wait up to three times three seconds for a Firebase push
 * token, call MainLib with the current service host, and branch on the returned string. Marker
 * values show a message or the connection-error screen, and any other non-empty value is opened
 * through ChamarWebApp before this activity finishes. The hosts and the database flag are fields
 * switched by a toggle button, so switching must happen before a login or About call for it to
 * take effect.
 */
using System;
using Android.App;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using ClassLibraryAndroid;
using ClassLibraryAndroid.ClassActivity;
using Firebase;
using Java.Lang;
using System.Threading.Tasks;
using Firebase.Iid;

namespace Lanrora.ClassActivity
{
    //=======================
    //Activity que contém a tela de login do aplicativo    
    [Activity(Theme = "@style/Theme.NoTitle", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class MainActivity : Activity
    {
        private Button btnEntra;
        private Button btnEsqueci;
        private Button btnSobre;
        private Button isDesenv;
        private Button btnCadastrar;
        private EditText txUsuario;
        private EditText txSenha;
        /// <summary>
        /// Filled only by Sobre, just before the address is handed to ChamarWebApp.
        /// </summary>
        public string url { get; set; }

        private Drawable drawable;           
        private Auxiliar aux;
        private AuxiliarLib auxLib;
        /// <summary>
        /// Push-token wait counter shared by Logar and AutoLogar; Logar resets it to 0 but
        /// AutoLogar does not, so a repeated automatic login skips the wait once three waits have
        /// been used.
        /// </summary>
        private int tentativa;
        /// <summary>
        /// Counts automatic-login retries across the recursive AutoLogar calls; it is reset only
        /// when the catch-marker branch gives up and shows its message.
        /// </summary>
        private int tentativaAutologin;
        /// <summary>
        /// Stays null when Play Services is unavailable or Firebase has no token yet; the login
        /// methods then poll for it.
        /// </summary>
        public string pushid;
        private string push;
        /// <summary>
        /// Bundle from the launching intent, null when no "pushData" extra was sent; passed
        /// unchanged to AutoLogin.
        /// </summary>
        private Bundle pushData;
        private ProgressBar progressBar;
        private Activity mainActivity;
        private FirebaseService firebaseService;

        //===================================
        //Ao executar a activity
        protected override void OnCreate(Bundle savedInstanceState)
        {            
            base.OnCreate(savedInstanceState);
            //Pega os dados que vem do push
            pushData = Intent.GetBundleExtra("pushData"); 
            SetContentView(Resource.Layout.Main);
            aux = new Auxiliar(this);
            auxLib = new AuxiliarLib(this);
            mainActivity = this;

            btnEntra = FindViewById<Button>(Resource.Id.btnEntra);
            txUsuario = FindViewById<EditText>(Resource.Id.TextUsuario);
            txSenha = FindViewById<EditText>(Resource.Id.TextSenha);
            btnEsqueci = FindViewById<Button>(Resource.Id.btnEsqueci);
            btnSobre = FindViewById<Button>(Resource.Id.btnSobre);
            isDesenv = FindViewById<Button>(Resource.Id.isDesenv);
            btnCadastrar = FindViewById<Button>(Resource.Id.btnCadastrar);
            progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            // The hosts start at the production constants; only desenvolvimento switches them.
            apphost = ConstantesGlobal.URL_APP_HOST;
            servicehost = ConstantesGlobal.URL_SERVICO_HOST;

            firebaseService = new FirebaseService();

            //Para fazer o push
            FirebaseApp.InitializeApp(this);
            // When Play Services is missing, pushid is not read here, so both login paths begin by
            // polling for the token.
            if (IsPlayServicesAvailable())
            {                            
                firebaseService.OnTokenRefresh();
                pushid = FirebaseInstanceId.Instance.Token;
            }
            System.Console.WriteLine("DEBUG is not defined");
            txSenha.EditorAction += Pronto;
            btnEntra.Click += (e, t) =>
            {
                VerificarLogin();
            };
            btnEsqueci.Click += (e, t) =>
            {
                LembrarSenha();
            };
            btnSobre.Click += (e, t) =>
            {
                Sobre();
            };
            btnCadastrar.Click += (e, t) =>
            {
                Cadastrar();
            };
            isDesenv.Click += (e, t) =>
            {
                desenvolvimento();
            };

            //Verifica as permissões do aplicativo
            if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage).ToString().Equals("Denied"))
            {
                // Asks for the permission with request code 0; in this branch OnCreate does not
                // start AutoLogar.
                ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.WriteExternalStorage }, 0);
            }
            else
            {
                //Só faz o login se a tela ainda estiver aberta
                if (!IsFinishing)
                {         
                    // Skipped when the activity is already closing, for example after
                    // IsPlayServicesAvailable called Finish on an unsupported device.
                    AutoLogar();
                }
            }
        }

        //===========================
        //Faz o login pelo teclado virtual
        private void Pronto(object sender, TextView.EditorActionEventArgs e)
        {
            // Handled is left false on every path, so the editor still gets its default handling
            // of the action after the login starts.
            e.Handled = false;
            if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
            {
                VerificarLogin();
                e.Handled = false;
            }
        }
        
        //==================================
        //Verifica se o usuario ou a senha estão vazios  
        public async void VerificarLogin()
        {
            // IsNullOrEmpty lets whitespace-only input through, so "   " is sent to the server as
            // a username or password.
            if (string.IsNullOrEmpty(txUsuario.Text) || string.IsNullOrEmpty(txSenha.Text))
            {
                //só exibe a mensagem se estiver na tela de login
                if (!IsFinishing)
                {                            
                    auxLib.MostrarMensagemOk(ConstantesGlobal.ATENCAO, ConstantesGlobal.USUARIO_SENHA_INVALIDO);
                }
            }
            else
            {
                await Logar();
            }
        }

        //Liga e desliga o giro do desenvolvimento
        private void desenvolvimento()
        {
            // The button label is the only record of the mode. If the label reads "producao", a
            // press switches to the development hosts and turns gravaDatabase off; any other label
            // switches back to production and turns it on.
            if (isDesenv.Text == "producao")
            {
                isDesenv.Text = "desenv";
                apphost = ConstantesGlobal.URL_APP_HOST_DESENV;
                servicehost = ConstantesGlobal.URL_SERVICO_HOST_DESENV;
                gravaDatabase = false;
            }
            else
            {
                isDesenv.Text = "producao";
                apphost = ConstantesGlobal.URL_APP_HOST;
                servicehost = ConstantesGlobal.URL_SERVICO_HOST;
                gravaDatabase = true;
            }
        }

        //=================================
        //Faz o login normal (usuario e senha) 
        public async Task Logar()
        {
            
            // Shown before the token wait, so the spinner stays visible for up to nine seconds
            // before the request is sent.
            progressBar.Visibility = ViewStates.Visible;
            //Pega o usuario e a senha digitados
            var usuario = txUsuario.Text;
            var senha = txSenha.Text;            

            try
            {
                //A variavel tentativa faz 3 tentativas e pula todo o procedimento
                tentativa = 0;
                // With no token, this waits 3 s, reads the token, and repeats at most three times;
                // if the token appears after the first wait, the loop stops at tentativa 1. The
                // login then goes ahead even if pushid is still null.
                while (pushid == null && tentativa < 3)
                {
                    tentativa += 1;
                    //Aguarda 3 segundos para gerar o pushId do Firebase
                    await Task.Delay(3000);
                    //Pega o pushId do Firebase 
                    pushid = FirebaseInstanceId.Instance.Token;
                }

                //Faz o login
                var mainLib = new MainLib(this, mainActivity);
                // The same app id constant fills both of the last two arguments.
                var retorno = await mainLib.Login(usuario, senha, servicehost, GetString(Resource.String.ProjetoNome),
                                        gravaDatabase, pushid, ConstantesGlobal.APPIDCONDOPRO, ConstantesGlobal.APPIDCONDOPRO);
                
                // The empty check runs first so that the Equals and Contains calls below never run
                // on a null result.
                if (string.IsNullOrEmpty(retorno))
                {                   
                    RunOnUiThread(() =>
                    {                    
                        progressBar.Visibility = ViewStates.Invisible;
                    });

                    //Não consegue verificar a conexão
                }
                else if (retorno.Equals(ConstantesGlobal.SEM_CONEXAO))
                {
                    RunOnUiThread(() =>
                    {
                        progressBar.Visibility = ViewStates.Invisible;
                    });
                    // On a connection failure, the error screen is opened with the "Login" tag and
                    // this screen is closed.
                    aux.ChamarErrorConexao(login);
                    Finish();


                    //Ocorreu algum erro da página 
                }
                else if (retorno.Contains(ConstantesGlobal.CATCH))
                {
                    // When the activity is closing, neither the message is shown nor the spinner
                    // hidden.
                    if (!IsFinishing)
                    {                        
                        auxLib.MostrarMensagemOk(ConstantesGlobal.ERROR, ConstantesGlobal.ERROR_HTTP);
                        RunOnUiThread(() =>
                        {
                            progressBar.Visibility = ViewStates.Invisible;
                        });
                    }                    

                }
                else
                {
                    System.Console.WriteLine("pushid: " + pushid);
                    // Any result that is not a marker is taken as the target to open in the web
                    // screen.
                    aux.ChamarWebApp(retorno);
                    RunOnUiThread(() =>
                    {
                        progressBar.Visibility = ViewStates.Invisible;
                    });
                    Finish();
                }
            }
            catch (System.Exception)
            {
                // Any exception from the token wait or the login call ends the same way as a
                // connection failure.
                RunOnUiThread(() =>
                {
                    progressBar.Visibility = ViewStates.Invisible;
                });
                aux.ChamarErrorConexao(login);
                Finish();
            }
        }

        //==========================
        //Faz o login automatico
        private async void AutoLogar()
        {
            //A variavel tentativa faz 3 tentativas e pula todo o procedimento caso nao consiga o pushid
            while (pushid == null && tentativa < 3)
            {
                tentativa += 1;
                //Aguarda 3 segundos para gerar o pushId do Firebase
                await Task.Delay(3000);
                //Pega o pushId do Firebase 
                pushid = FirebaseInstanceId.Instance.Token;
            }
            try
            {                
                progressBar.Visibility = ViewStates.Visible;
                var autologin = new MainLib(this, mainActivity);
                var retorno = await autologin.AutoLogin(servicehost, pushid, ConstantesGlobal.APPIDCONDOPRO, GetString(Resource.String.ProjetoNome), pushData);
                
                // SEM_NIU is compared before the empty check; it quietly leaves the user on the
                // login form.
                if (retorno == ConstantesGlobal.SEM_NIU)
                {                    
                    RunOnUiThread(() =>
                    {
                        progressBar.Visibility = ViewStates.Invisible;
                    });
                    //Não consegue retornar nada do web service
                }
                else if (string.IsNullOrEmpty(retorno))
                {                    
                    auxLib.MostrarMensagemOk(ConstantesGlobal.ERROR, ConstantesGlobal.ERROR_HTTP);
                    RunOnUiThread(() =>
                    {
                        progressBar.Visibility = ViewStates.Invisible;
                    });

                    //Não consegue verificar a conexão
                }
                else if (retorno.Equals(ConstantesGlobal.SEM_CONEXAO))
                {                    
                    // Unlike the other branches, this one closes the screen without hiding the
                    // spinner.
                    aux.ChamarErrorConexao(login);
                    Finish();

                    //Tenta fazer o login 3 vezes caso de algum erro interno da Api login
                }
                else if (retorno.Equals(ConstantesGlobal.ERROR_HTTP))
                {
                    progressBar.Visibility = ViewStates.Invisible;
                    // Retry trace: starting at 0, failures raise the counter to 1, 2 and 3, each
                    // followed by a new AutoLogar. A fourth failure sees 3, which is not <= 2, and
                    // stops, giving at most three retries after the first attempt.
                    if (tentativaAutologin <= 2)
                    {
                        tentativaAutologin++;
                        AutoLogar();
                    }

                    //Ocorreu algum erro da página
                }
                else if (retorno.Contains(ConstantesGlobal.CATCH))
                {
                    progressBar.Visibility = ViewStates.Invisible;

                    //Tenta fazer o login 3 vezes se algum erro ocorrer
                    if (tentativaAutologin <= 2)
                    {
                        // Here the retry is started before the counter is raised, so the counter
                        // changes only when the new call first yields at an await.
                        AutoLogar();
                        tentativaAutologin++;
                    }
                    else
                    {
                        //Só exibe a mensagem se estiver na tela de login
                        if (!IsFinishing)
                        {                            
                            auxLib.MostrarMensagemOk(ConstantesGlobal.ERROR, ConstantesGlobal.ERROR_HTTP);
                            // The counter is reset only when the message is shown, so a later
                            // automatic login again gets three retries.
                            tentativaAutologin = 0;
                        }                         
                    }
                }
                else
                {
                    RunOnUiThread(() =>
                    {
                        progressBar.Visibility = ViewStates.Invisible;
                    });
                    // Success: the returned value is opened as a web page and the login screen is
                    // closed.
                    aux.ChamarWebApp(retorno);
                    Finish();
                }
            }
            catch (System.Exception)
            {
                RunOnUiThread(() =>
                {
                    progressBar.Visibility = ViewStates.Invisible;
                });
                aux.ChamarErrorConexao(login);
                Finish();
            }
        }

        //Lembrar senha
        private void LembrarSenha()
        {
            //Valida a conexão antes
            if (!auxLib.ValidarConexao())
            {
                // Forgotten-password, About and sign-up share this pattern: check the connection,
                // open either the error screen or the target screen, then close this activity in
                // both cases.
                aux.ChamarErrorConexao(login);
                Finish();
            }
            else
            {
                aux.ChamarLembrar();
                Finish();
            }
        }

        //Chama a página de sobre
        private void Sobre()
        {
            //Valida a conexão antes
            if (!auxLib.ValidarConexao())
            {
                aux.ChamarErrorConexao(login);
                Finish();
            }
            else
            {
                // The address is host, then project name, then the About path; after the toggle,
                // apphost holds the development host.
                url = apphost + GetString(Resource.String.ProjetoNome) + ConstantesGlobal.SOBRE;
                aux.ChamarWebApp(url);
                Finish();
            }
        }

        //Chama a página de cadastro
        private void Cadastrar()
        {
            //Valida a conexão antes
            if (!auxLib.ValidarConexao())
            {
                aux.ChamarErrorConexao(login);
                Finish();
            }
            else
            {
                aux.ChamarCadastrar();
                Finish();
            }
        }

        //==========================
        //Devemos usar essa opção para notificar o usuario caso Play Services não estiver instalado
        public bool IsPlayServicesAvailable()
        {
            // Every result other than Success returns false.
            int resultCode = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != Android.Gms.Common.ConnectionResult.Success)
            {
                // The braceless if has only the WriteLine as its body, so a user-resolvable error
                // is only logged, and only other errors close the activity.
                if (Android.Gms.Common.GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))

                    System.Console.WriteLine(Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorString(resultCode));
           
                else
                {
                    System.Console.WriteLine("Sorry, this device is not supported");
                    Finish();
                }
                // A false result here means OnCreate never reads the Firebase token.
                return false;
            }
            else
            {
                System.Console.WriteLine("Google Play Services is available.");
                return true;
            }
        }

        /// <summary>
        /// Set in OnCreate and switched by desenvolvimento; read by the login methods and Sobre.
        /// </summary>
        string apphost = "";
        string servicehost = "";
        /// <summary>
        /// Passed to MainLib.Login; true for production, false after switching to development.
        /// </summary>
        bool gravaDatabase = true;
        /// <summary>
        /// SDK level parsed from the Build.VERSION.Sdk string when the activity is constructed.
        /// </summary>
        private int versao = Convert.ToInt32(Build.VERSION.Sdk);
        /// <summary>
        /// Tag passed to ChamarErrorConexao from every error path in this activity.
        /// </summary>
        private string login = "Login";

    }
}
