// The jobs of the app, driven as a user would through the Launcher's commands, the device
// stand-in and the Portal.
using System.IO;
using System.Linq;
using Android.App;
using Android.Webkit;
using AndroidHost;
using ClassLibraryAndroid;
using Lanrora;
using Lanrora.ClassActivity;
using Lanrora.ConstantesGlobals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the whole app from the outside: each test gets a fresh Launcher, sends it text commands
/// (type, tap, link, back, offline, grant, push and so on), then reads the shared static Device for
/// the top activity, back stack, dialogs, external intents, clipboard, file input and
/// notifications. The private helpers bundle the usual command sequences and readings so that each
/// test reads as one user journey. Device is static and shared between tests, which is why the
/// assembly turns off parallel test runs. Commands run in the order given, and most assertions
/// depend on the state that the earlier commands left behind.
/// </summary>
public class AppTests
{
    /// <summary>
    /// Production base URL. Tests match it by prefix because a login adds a niu query to the
    /// Home/Index path.
    /// </summary>
    const string App = "http://app.portal.example/Lanrora/";
    /// <summary>
    /// xUnit builds a new instance of this class for every test, so each test gets its own
    /// Launcher.
    /// </summary>
    readonly Launcher.Launcher launcher = new Launcher.Launcher();

    /// <summary>
    /// Tests start on the login screen. Only the splash test starts the launcher's default entry
    /// instead.
    /// </summary>
    public AppTests() => launcher.Start(typeof(MainActivity));

    /// <summary>
    /// Runs the commands in order, then checks that none of them crashed the app, so every helper
    /// built on Do also guards against crashes.
    /// </summary>
    void Do(params string[] commands)
    {
        foreach (var command in commands) launcher.Execute(command);
        Assert.Null(Device.Crash);
    }

    /// <summary>
    /// An empty usuario sends "type TextUsuario " with nothing after it, which leaves the field
    /// blank.
    /// </summary>
    void Login(string usuario = "maria", string senha = "maria123") => Do($"type TextUsuario {usuario}", $"type TextSenha {senha}", "tap btnEntra");
    /// <summary>
    /// Starts MainActivity again over the saved state and waits until it goes idle, so any redirect
    /// on startup has finished before the assertions run.
    /// </summary>
    void Relaunch() { Device.Launch(typeof(MainActivity)); Device.WaitIdle(); }
    /// <summary>
    /// Null when the stack is empty. Otherwise it is the short type name the assertions compare
    /// against.
    /// </summary>
    static string Top => Device.Top?.GetType().Name;
    /// <summary>
    /// Both WebloadActivity and WebConteudoActivity have a webConteudo view, so this reads the
    /// current page on either screen. It throws on any other top activity.
    /// </summary>
    static string Url => Device.Top.FindViewById<WebView>(Resource.Id.webConteudo).Url;
    /// <summary>
    /// The URL extra that the error screen was opened with, for example "Login" after a failed
    /// login or the page that failed to load.
    /// </summary>
    static string ErrorUrl => Device.Top.Intent.GetStringExtra("URL");
    /// <summary>
    /// The most recent AlertDialog, or null when none has been shown.
    /// </summary>
    static AlertDialog Dialog => Device.Dialogs.OfType<AlertDialog>().LastOrDefault();
    /// <summary>
    /// Last() throws when no external intent has been started yet.
    /// </summary>
    static string LastIntent => Device.External.Last().ToString();

    [Fact]
    public void Splash_OpensLoginAfterThreeSeconds()
    {
        launcher.Start();
        Assert.Equal("SplashActivity", Top);
        // Waiting 3.5 seconds goes past the three-second delay. A stack holding only MainActivity
        // shows that the splash closed itself.
        Do("wait 3.5");
        Assert.Equal(new[] { "MainActivity" }, Device.Stack.Select(a => a.GetType().Name));
    }

    [Fact]
    public void AutoLogin_OpensSavedSession_AndStaysOnLoginWithoutOne()
    {
        Do("grant");
        Relaunch();
        Assert.Equal("MainActivity", Top);
        Login();
        // Keeps the exact session URL, query included, so that after the relaunch the restored
        // page can be checked against it.
        var url = Url;
        Relaunch();
        Assert.Equal("WebloadActivity", Top);
        Assert.Equal(url, Url);
        // The logoff link is the session URL with Home/Index replaced by Home/Logoff, so the query
        // stays the same.
        Do("link " + url.Replace("Home/Index", "Home/Logoff"));
        Assert.Equal("MainActivity", Top);
        Relaunch();
        // Ending on the login screen shows that the logoff cleared the saved session.
        Assert.Equal("MainActivity", Top);
    }

    [Fact]
    public void Login_ByButton_OpensWebApp()
    {
        Login();
        Assert.Equal("WebloadActivity", Top);
        // Only the prefix is checked, because the niu value differs from one session to the next.
        Assert.StartsWith(App + "Home/Index?niu=", Url);
        Assert.Empty(Device.Dialogs);
    }

    [Fact]
    public void Login_ByDoneKey_OpensWebApp()
    {
        // The done key on the password field submits the form just as the button does.
        Do("type TextUsuario joao", "type TextSenha joao123", "done TextSenha");
        Assert.StartsWith(App + "Home/Index?niu=", Url);
    }

    [Theory]
    [InlineData("", "maria123")]
    [InlineData("maria", "errada")]
    public void Login_EmptyFieldOrWrongPassword_ShowsMessage(string usuario, string senha)
    {
        Login(usuario, senha);
        Assert.Equal("MainActivity", Top);
        // A blank user name and a wrong password give the same title and message.
        Assert.Equal((ConstantesGlobal.ATENCAO, ConstantesGlobal.USUARIO_SENHA_INVALIDO), (Dialog.Title, Dialog.Message));
    }

    [Fact]
    public void Login_Offline_OpensErrorScreen()
    {
        Do("offline");
        Login();
        // Failing while offline passes "Login" as the URL, so a retry from the error screen goes
        // back to the login screen.
        Assert.Equal(("ErrorConectionActivity", "Login"), (Top, ErrorUrl));
    }

    [Fact]
    public void DevelopmentSwitch_UsesDevelopmentHosts_AndSavesNothing()
    {
        Do("grant", "tap isDesenv");
        Login();
        // The development switch changes the host to the desenv one.
        Assert.StartsWith("http://app.desenv.portal.example/Lanrora/Home/Index?niu=", Url);
        Relaunch();
        // Permission was granted but the relaunch still stops at login, so nothing was saved in
        // development mode.
        Assert.Equal("MainActivity", Top);
    }

    [Fact]
    public void ForgotPassword_SendsReminder_ThenLogin()
    {
        Do("tap btnEsqueci", "type txtEmailLembrar maria@example.com", "tap btn_envia");
        Assert.Equal(ConstantesGlobal.SUCESSO, Dialog.Title);
        Assert.Contains("maria@example.com", Dialog.Message);
        // Confirming the success dialog closes the reminder screen and leaves only MainActivity on
        // the stack.
        Do("dialog positive");
        Assert.Equal(new[] { "MainActivity" }, Device.Stack.Select(a => a.GetType().Name));
    }

    [Fact]
    public void ForgotPassword_UnknownEmail_BackHomeAndOffline()
    {
        Do("tap btnEsqueci", "type txtEmailLembrar ninguem@example.com", "tap btn_envia");
        Assert.Equal("E-mail não cadastrado.", Dialog.Message);
        Do("back");
        Assert.Equal("MainActivity", Top);
        Do("tap btnEsqueci", "home");
        Assert.Equal("MainActivity", Top);
        // While offline the reminder button goes straight to the error screen.
        Do("offline", "tap btnEsqueci");
        Assert.Equal("ErrorConectionActivity", Top);
    }

    [Fact]
    public void About_OpensWebAppAtAboutPage()
    {
        Do("tap btnSobre");
        // The exact match shows that About opens without a session, because no niu query is added.
        Assert.Equal(App + "Home/Sobre", Url);
    }

    [Fact]
    public void SignUp_LoadsPage_BackHomeOfflineAndLoadError()
    {
        Do("tap btnCadastrar");
        var page = Device.Top.FindViewById<WebView>(Resource.Id.webViewCadastro);
        // The sign-up address is URL_CADASTRAR followed by the language tag pt-BR.
        Assert.Equal(ConstantesGlobal.URL_CADASTRAR + "pt-BR", page.Url);
        // The progress circle is hidden again once the page has loaded.
        Assert.Equal(Android.Views.ViewStates.Invisible, Device.Top.FindViewById<Android.Widget.ProgressBar>(Resource.Id.progress_circle_cadastrar).Visibility);
        Do("back");
        Assert.Equal("MainActivity", Top);
        Do("tap btnCadastrar", "home");
        Assert.Equal("MainActivity", Top);
        Do("tap btnCadastrar", "link http://fora.example/");
        // A host outside the app's own is treated as a load error and handed to the error screen.
        Assert.Equal(("ErrorConectionActivity", "http://fora.example/"), (Top, ErrorUrl));
        Relaunch();
        Do("tap btnCadastrar", "offline", "link " + App + "Termos");
        // Even a link on the app's own host goes to the error screen when the device is offline.
        Assert.Equal(("ErrorConectionActivity", App + "Termos"), (Top, ErrorUrl));
    }

    [Fact]
    public void SignUp_Upload_CameraAndGallery()
    {
        // The positive button of the upload dialog picks the camera.
        Do("grant", "tap btnCadastrar", "upload", "dialog positive");
        Assert.Matches(@"^android.media.action.IMAGE_CAPTURE .*output=\[content://com.Elberio.lanrora.fileprovider/external/Pictures/IMG_\d{14}\d+.jpg\]", LastIntent);
        Do("result photo");
        Assert.Matches(@"^file://.*/external/Pictures/IMG_\d+\.jpg$", Device.FileInput);
        Assert.True(File.Exists(Device.FileInput.Substring(7)));
        Do("upload", "dialog negative");
        Assert.Contains("android.intent.action.CHOOSER", LastIntent);
        Assert.Contains("android.intent.action.GET_CONTENT */* android.intent.category.OPENABLE android.intent.extra.ALLOW_MULTIPLE=[True]", LastIntent);
        // Several picked items reach the page joined by spaces.
        Do("result ok content://a content://b content://c");
        Assert.Equal("content://a content://b content://c", Device.FileInput);
        Do("upload", "dialog negative", "result ok content://a");
        Assert.Equal("content://a", Device.FileInput);
        Do("upload", "dialog negative", "result cancel");
        // A cancelled pick gives the page the text "null".
        Assert.Equal("null", Device.FileInput);
    }

    [Fact]
    public void SignUp_UploadWithoutPermission_RequestsItAndRefuses()
    {
        Do("tap btnCadastrar", "upload");
        // Without the storage permission the upload is refused and a request for that one
        // permission is made.
        Assert.Equal("refused", Device.FileInput);
        Assert.Equal(Android.Manifest.Permission.WriteExternalStorage, Device.PermissionRequest.Value.Permissions.Single());
        Do("grant", "upload");
        Assert.Equal("Enviar Imagem", Dialog.Title);
    }

    [Fact]
    public void ErrorScreen_RetryStaysOffline_ThenOpensLoginOrUrl()
    {
        Do("offline", "tap btnSobre", "tap button_retentar");
        Assert.Equal("ErrorConectionActivity", Top);
        Do("online", "tap button_retentar");
        // Coming from the About button, a retry once back online leads to the login screen.
        Assert.Equal("MainActivity", Top);
        Do("tap btnCadastrar", "offline", "link " + App + "Termos", "online", "tap button_retentar");
        // When the error came from a page URL, the retry opens that URL in WebloadActivity.
        Assert.Equal(("WebloadActivity", App + "Termos"), (Top, Url));
    }

    [Fact]
    public void WebApp_LinksContentScreen_History_RootAndLoadError()
    {
        Login();
        var index = Url;
        Do("link " + App + "Home/Boletos");
        Assert.Equal(("WebConteudoActivity", App + "Home/Boletos"), (Top, Url));
        Do("back");
        Assert.Equal(("WebloadActivity", index), (Top, Url));
        Assert.Empty(Device.Dialogs);
        // A link back to Home/Index followed by back returns the view to the original index URL.
        Do("link " + App + "Home/Index?aba=2", "back");
        Assert.Equal(index, Url);
        Do("link http://app.portal.example/");
        // The bare host link logs out and leaves only the login screen on the stack.
        Assert.Equal(new[] { "MainActivity" }, Device.Stack.Select(a => a.GetType().Name));
        Login();
        Do("link http://fora.example/Home/Index");
        // A foreign host is an error even when its path is Home/Index.
        Assert.Equal(("ErrorConectionActivity", "http://fora.example/Home/Index"), (Top, ErrorUrl));
    }

    /// <summary>
    /// Logs in and opens the content screen, which most of the content tests start from.
    /// </summary>
    void OpenContent()
    {
        Login();
        Do("link " + App + "Home/Boletos");
        Assert.Equal("WebConteudoActivity", Top);
    }

    [Fact]
    public void WebContent_DialCopyAndMaps()
    {
        OpenContent();
        Do("link tel:5511999990000");
        Assert.Equal("android.intent.action.DIAL tel:5511999990000", LastIntent);
        Assert.Empty(Device.Dialogs);
        Do("link " + App + "Boleto?copy=2379%201234");
        // The copy value is URL-decoded, so %20 becomes a space, before it goes to the clipboard
        // with a toast.
        Assert.Equal("2379 1234", Device.Clipboard);
        Assert.NotNull(Device.Toast);
        Do("link " + App + "Mapa?latitude=-23.5&longitude=-46.6");
        // latitude and longitude are built into a geo URI, and the content page itself stays
        // loaded.
        Assert.Equal("android.intent.action.VIEW geo:-23.5,-46.6?q=-23.5,-46.6", LastIntent);
        Assert.Equal(("WebConteudoActivity", App + "Home/Boletos"), (Top, Url));
        Assert.Empty(Device.Dialogs);
    }

    [Fact]
    public void WebContent_Pdf_AsksPermissionThenDownloadsAndOpens()
    {
        OpenContent();
        Do("link " + App + "Boleto?dl=1", "deny");
        // After the permission is denied, nothing is downloaded or opened.
        Assert.Empty(Device.External);
        Do("link " + App + "Boleto?dl=1", "grant");
        Assert.Equal("android.intent.action.VIEW content://com.Elberio.lanrora.fileprovider/external/Download/Boleto.pdf application/pdf", LastIntent);
        // The file name comes from the last path segment, here Boleto, and is saved under
        // external/Download.
        Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(Device.Folder, "external", "Download", "Boleto.pdf")));
        Do("link " + App + "Outro?dl=1");
        // Once the permission is granted, a later download starts right away with no new request.
        Assert.EndsWith("Download/Outro.pdf application/pdf", LastIntent);
    }

    [Fact]
    public void WebContent_ExternalApp_IndexAndRoot()
    {
        OpenContent();
        Do("link " + App + "chamarapp");
        Assert.Equal("android.intent.action.VIEW market://details?id=com.example.condominio", LastIntent);
        // When the package is missing, the store page opens and the content screen closes.
        Assert.Equal("WebloadActivity", Top);
        Do("install com.example.condominio", "link " + App + "Home/Boletos", "link " + App + "chamarapp");
        // Once installed, the package is started through its MAIN intent.
        Assert.Equal("android.intent.action.MAIN com.example.condominio", LastIntent);
        Do("link " + App + "Home/Boletos", "link " + App + "Home/Index");
        // A link to Home/Index from the content screen closes it, leaving only WebloadActivity.
        Assert.Equal(new[] { "WebloadActivity" }, Device.Stack.Select(a => a.GetType().Name));
        Do("link " + App + "Home/Boletos", "link http://app.portal.example/");
        Assert.Equal("MainActivity", Top);
        Assert.Empty(Device.Dialogs);
    }

    [Fact]
    public void WebContent_BackAndOffline()
    {
        OpenContent();
        Do("link " + App + "Home/Avisos", "back");
        // Back on the content screen moves through its own page history.
        Assert.Equal(("WebConteudoActivity", App + "Home/Boletos"), (Top, Url));
        Do("offline", "link " + App + "Home/Avisos");
        Assert.Equal(("ErrorConectionActivity", App + "Home/Avisos"), (Top, ErrorUrl));
    }

    [Fact]
    public void Push_NotificationOpensPushedPage()
    {
        Do("grant", "push pagina=Home/Avisos titulo=Aviso mensagem=Assembleia", "notification 0");
        // Tapping the notification before login only reaches the login screen.
        Assert.Equal("MainActivity", Top);
        Login();
        // After login the push token shows up in the device log.
        Assert.Contains(Device.Log, l => l.Contains(Firebase.Iid.FirebaseInstanceId.Instance.Token));
        Do("push pagina=Home/Avisos titulo=Aviso mensagem=Assembleia");
        Assert.Equal("Aviso | Assembleia", Device.Notifications.Single().ToString());
        Do("notification 0");
        // Once logged in, tapping the notification opens the pushed page with a session query and
        // clears the notification.
        Assert.StartsWith(App + "Home/Avisos?niu=", Url);
        Assert.Empty(Device.Notifications);
    }

    [Theory]
    [InlineData(23, "M")]
    [InlineData(20, null)]
    public void AndroidVersionName_NamesApiLevel(int sdk, string name)
    {
        // With API level 23 the result is "M"; with 20 the result is null.
        Device.Sdk = sdk;
        Assert.Equal(name, new AndroidVersionName().Name());
    }

    [Fact]
    public void IsAppInstalled_AsksPackageManager()
    {
        // Built on the current top activity. Its answer follows what the install command has set
        // on the device.
        var aux = new Auxiliar(Device.Top);
        Assert.False(aux.IsAppInstalled("com.example.condominio"));
        Do("install com.example.condominio");
        Assert.True(aux.IsAppInstalled("com.example.condominio"));
    }
}
