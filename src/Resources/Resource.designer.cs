// Hand-written in place of the file that the Android build generates from Resources/: one constant
// for each resource that the code uses.
namespace Lanrora
{
    public partial class Resource
    {
        public partial class Color
        {
            public const int branco = 2131034112;
        }

        public partial class Drawable
        {
            public const int Icon = 2131099648;
            public const int vazio = 2131099649;
        }

        public partial class Id
        {
            public const int TextUsuario = 2131165184;
            public const int TextSenha = 2131165185;
            public const int btnEntra = 2131165186;
            public const int btnEsqueci = 2131165187;
            public const int btnCadastrar = 2131165188;
            public const int btnSobre = 2131165189;
            public const int isDesenv = 2131165190;
            public const int progressBar = 2131165191;
            public const int webViewCadastro = 2131165192;
            public const int progress_circle_cadastrar = 2131165193;
            public const int webConteudo = 2131165194;
            public const int button_retentar = 2131165195;
            public const int txtEmailLembrar = 2131165196;
            public const int btn_envia = 2131165197;
            public const int progress_circle_Lembrar = 2131165198;
        }

        public partial class Layout
        {
            public const int ActivityLemrarLayout = 2131230720;
            public const int CadastrarLayout = 2131230721;
            public const int ErroConectionLayout = 2131230722;
            public const int Main = 2131230723;
            public const int Web = 2131230724;
        }

        public partial class String
        {
            public const int idioma = 2131296256;
            public const int ProjetoNome = 2131296257;
        }

        public partial class Style
        {
            public const int CustomDialogTheme = 2131361792;
        }
    }
}
