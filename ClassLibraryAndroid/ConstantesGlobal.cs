/*
 * The texts, markers and hosts shared by the app and the library. SEM_CONEXAO, CATCH and SEM_NIU
 * are the markers MainLib returns; RECEBERA_EMAIL is both LembrarSenhaLib's success value and the
 * format of the success message, with the email as {0}.
 */
namespace ClassLibraryAndroid
{
    public class ConstantesGlobal
    {
        public const string OK = "OK";
        public const string ATENCAO = "ATENÇÃO";
        public const string SUCESSO = "Sucesso";
        public const string ERROR = "Erro";
        public const string USUARIO_SENHA_INVALIDO = "Usuário ou senha inválidos.";
        public const string ERROR_HTTP = "Não foi possível falar com o servidor. Tente novamente.";
        public const string RECEBERA_EMAIL = "Você receberá em {0} um e-mail para criar uma nova senha.";
        public const string SEM_CONEXAO = "Sem conexão com a internet.";
        public const string CATCH = "Exceção: ";
        public const string SEM_NIU = "SEM_NIU";

        public const string URL_APP_HOST = "http://app.portal.example/";
        public const string URL_SERVICO_HOST = "http://servico.portal.example/";
        public const string URL_APP_HOST_DESENV = "http://app.desenv.portal.example/";
        public const string URL_SERVICO_HOST_DESENV = "http://servico.desenv.portal.example/";
        public const string URL_CADASTRAR = URL_APP_HOST + "Cadastro/Novo?idioma=";
        public const string SOBRE = "/Home/Sobre";
        public const string APPIDCONDOPRO = "condopro";
    }
}
