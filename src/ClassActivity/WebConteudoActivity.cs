using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Views;
using Android.Webkit;
using ClassLibraryAndroid.ClassActivity;
using ClassLibraryAndroid;
using Java.Lang;
using Exception = Java.Lang.Exception;

namespace Lanrora.ClassActivity
{
    //=======================
    //Activity que contém a tela de navegação web do aplicativo
    [Activity(Theme = "@style/Theme.NoTitle", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class WebConteudoActivity : Activity
    {               
        private WebView webConteudo;        

        //===================================
        //Ao executar a activity
        protected override void OnCreate(Bundle savedInstanceState)
        {       
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.Web);
                webConteudo = FindViewById<WebView>(Resource.Id.webConteudo);
                webConteudo.Settings.JavaScriptEnabled = true;
                //Cria o delegate web contage
                webConteudo.SetWebViewClient(new WebViewClient());
                webConteudo.SetWebViewClient(new MyWebConteudo(this));
                string url = Intent.GetStringExtra("URL") ?? "Data not available";
                //carrega a url no webview
                webConteudo.LoadUrl(url);                

            }
            catch (Android.Content.Res.Resources.NotFoundException ex)
            {
                Console.WriteLine(ex);
                throw;
            }

        }

        //Verifica as permissões do aplicativo
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {            
            var auxLib = new AuxiliarLib(this);
            if (requestCode == 0)
            {
                if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                {
                    //verifica se é para abrir ou fazer o download do pdf
                    auxLib.ChamarPDF(permissions[1]);
                }
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }
        
        //============================
        //Joguei aqui, porque o botão voltar do Android estava bloquiante, estava aberto a tela do APP
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back && webConteudo.CanGoBack())
            {
                webConteudo.GoBack();
                return true;
            }
            return base.OnKeyDown(keyCode, e);
        }

        //Delegate chama a web
        public class MyWebConteudo : WebViewClient
        {
            public Activity contextWebConteudoActivity;
            private bool mostrarProgresso;
            private string urlInicial;
            private int primeiraVez;
            private Auxiliar aux;            
            private AuxiliarLib auxLib;

            public MyWebConteudo(Activity contextWebConteudoActivity)
            {
                this.contextWebConteudoActivity = contextWebConteudoActivity;
            }
        
            //Retorna a imagem do loader e as cores da barra superior
            public Drawable imagem(int id)
            {
                var versao = Convert.ToInt32(Build.VERSION.Sdk);
                
                Drawable drawable;
                if (versao >= 21)
                {
                    drawable = contextWebConteudoActivity.GetDrawable(Resource.Color.branco);
                }
                else
                {
                    drawable = ContextCompat.GetDrawable(contextWebConteudoActivity, Resource.Color.branco);
                }
                return drawable;
            }            

            //===============================
            //Método que verifica qual url foi carregada
            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                if (aux == null)
                {
                    aux = new Auxiliar(contextWebConteudoActivity);
                }
                if (auxLib == null)
                {
                    auxLib = new AuxiliarLib(contextWebConteudoActivity);
                }
                if (url.Equals("http://app.portal.example/") ||
                    url.Equals("http://m.portal.example/"))
                {
                    view.StopLoading();
                    aux.ChamarLogin();
                    contextWebConteudoActivity.Finish();
                    return true;
                }
                //Cria o progresso na activity caso não exista
                if (mostrarProgresso == false)
                {
                    var drawableLoader = imagem(Resource.Color.branco);
                    aux.CriarLoad(drawableLoader, true);
                    aux.CriarLoad(null, true);
                    mostrarProgresso = true;
                }
                if (url.Contains("tel:"))
                {
                    view.StopLoading();
                    auxLib.ChamarTelefone(url);
                    aux.CriarLoad(null, false);
                    mostrarProgresso = false;
                    return true;
                }
                else
                {
                    view.LoadUrl(url);
                    return true;
                }
            }

            //==============================
            //Preenche a webview sem a url, com a url inicial
            public override void OnPageStarted(WebView view, string url, Bitmap favicon)
            {
                if (aux == null)
                {
                    aux = new Auxiliar(contextWebConteudoActivity);
                }

                if (auxLib == null)
                {
                    auxLib = new AuxiliarLib(contextWebConteudoActivity);
                }

                if (url.Equals("http://app.portal.example/") ||
                    url.Equals("http://m.portal.example/"))
                {
                    view.StopLoading();
                    aux.ChamarLogin();
                    contextWebConteudoActivity.Finish();
                    return;
                }

                //Passa a url inicial uma unica vez
                if (primeiraVez == 0)
                {
                    urlInicial = url;
                    primeiraVez = 1;
                }

                //Verifica se tem a conexão se não chama a tela desconectada.
                if (!auxLib.ValidarConexao())
                {
                    view.StopLoading();
                    aux.ChamarErrorConexao(url);
                    contextWebConteudoActivity.Finish();
                    aux.CriarLoad(null, false);
                    mostrarProgresso = false;
                    return;
                }
                else
                {
                    //Cria o progresso na activity caso não exista
                    if (mostrarProgresso == false)
                    {
                        var drawableLoader = imagem(Resource.Color.branco);
                        aux.CriarLoad(drawableLoader, true);
                        aux.CriarLoad(null, true);
                        mostrarProgresso = true;
                    }

                    //Se for a url do authenticaded ele faz Logoff
                    if (url.Contains("/Home/Index"))
                    {
                        aux.CriarLoad(null, false);
                        contextWebConteudoActivity.Finish();
                        view.StopLoading();
                        return;
                    }
              
                    //Se é para fazer o download do pdf                
                    if (url.Contains("dl=1"))
                    {
                        if (ContextCompat.CheckSelfPermission(contextWebConteudoActivity, Android.Manifest.Permission.WriteExternalStorage).ToString().Equals("Denied"))
                        {
                            ActivityCompat.RequestPermissions(contextWebConteudoActivity, new string[] { Android.Manifest.Permission.WriteExternalStorage, url }, 0);
                            return;
                        }
                        else
                        {
                            auxLib.ChamarPDF(url);
                        }
                    }
                    //Se é para copiar a linha digitavel
                    if (url.Contains("copy="))
                    {
                        view.StopLoading();
                        auxLib.CopiarBoletoUrl(url);                    
                    }
                    //Chama o aplicativo externo
                    if (url.Contains("chamarapp"))
                    {
                        //Dessa forma evita de fazer lop digitavel se o usuario apertar o botao voltar
                        view.LoadUrl("http://app.portal.example/Home/Index");
                        auxLib.ChamarIcondominio();
                    }
                    if (url.Contains("latitude"))
                    {
                        view.StopLoading();
                        auxLib.ChamarMaps(url);
                    }
                }
                base.OnPageStarted(view, url, favicon);

            }

            public override void OnPageFinished(WebView view, string url)
            {
                if (mostrarProgresso)
                {
                    //Remove o laoder quando a página principal termina de carregar                    
                    aux.CriarLoad(null, false);
                    mostrarProgresso = false;
                }
                base.OnPageFinished(view, url);
            }

            //Se der algum tipo de problema na conexão, ele chama esse método, para ter a opção de reconectar
            public override void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
            {
                if (aux == null)
                {
                    aux = new Auxiliar(contextWebConteudoActivity);
                }

                view.StopLoading();
                aux.ChamarErrorConexao(failingUrl);
                contextWebConteudoActivity.Finish();
                //Remove o progresso da activity
                aux.CriarLoad(null, false);
                mostrarProgresso = false;
            }            

        }
    }
}
