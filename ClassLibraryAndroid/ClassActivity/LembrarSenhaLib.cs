/*
 * Asks the portal's service to send a password reminder to an email. Returns
 * ConstantesGlobal.RECEBERA_EMAIL when it is sent; otherwise shows the reason and returns null.
 */
using System;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Android.Content;

namespace ClassLibraryAndroid.ClassActivity
{
    /// <summary>
    /// Every failure is shown in a dialog here, so callers need only test the result for null.
    /// </summary>
    public class LembrarSenhaLib
    {
        private readonly AuxiliarLib auxLib;

        public LembrarSenhaLib(Context context)
        {
            auxLib = new AuxiliarLib(context);
        }

        public async Task<string> LembrarSenha(string email, string idioma)
        {
            if (!auxLib.ValidarConexao())
            {
                auxLib.MostrarMensagemOk(ConstantesGlobal.ATENCAO, ConstantesGlobal.SEM_CONEXAO);
                return null;
            }
            try
            {
                // Posts to the fixed URL_SERVICO_HOST, while MainLib takes its host as an
                // argument.
                var resposta = await AuxiliarLib.http.PostAsJsonAsync(ConstantesGlobal.URL_SERVICO_HOST + "api/lembrarsenha", new { email, idioma });
                // Returned unformatted, with {0} still in place.
                if (resposta.IsSuccessStatusCode) return ConstantesGlobal.RECEBERA_EMAIL;
                // If the error body is not JSON, reading it throws and the catch shows the generic
                // error instead.
                auxLib.MostrarMensagemOk(ConstantesGlobal.ATENCAO, (await resposta.Content.ReadFromJsonAsync<Resposta>()).Mensagem);
            }
            catch (Exception)
            {
                auxLib.MostrarMensagemOk(ConstantesGlobal.ERROR, ConstantesGlobal.ERROR_HTTP);
            }
            return null;
        }
    }
}
