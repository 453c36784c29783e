/*
 * Login against the portal's service. Login asks with user and password and, when gravaDatabase is
 * set, keeps the session number (NIU) that the service returns in the local SQLite database;
 * AutoLogin asks again with the kept NIU and the push data. Both return the web-app URL, or one of
 * the markers of ConstantesGlobal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using SQLite;

namespace ClassLibraryAndroid.ClassActivity
{
    /// <summary>
    /// Login always writes Id 1, so the table holds at most one session and each kept NIU replaces
    /// the last.
    /// </summary>
    public class Sessao
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Niu { get; set; }
    }

    /// <summary>
    /// One shape for every reply: Login reads Niu and Url, AutoLogin only Url, LembrarSenhaLib only
    /// Mensagem; ReadFromJsonAsync matches the names without regard to case.
    /// </summary>
    internal record Resposta(string Niu, string Url, string Mensagem);

    public class MainLib
    {
        private readonly Context context;
        private readonly Activity activity;
        private readonly AuxiliarLib auxLib;

        public MainLib(Context context, Activity activity)
        {
            this.context = context;
            this.activity = activity;
            auxLib = new AuxiliarLib(context);
        }

        /// <summary>
        /// CreateTable adds the table only when it is missing and keeps its rows, so each call can
        /// run it; callers dispose the connection with using.
        /// </summary>
        private SQLiteConnection AbrirBanco()
        {
            var banco = new SQLiteConnection(Path.Combine(context.FilesDir.AbsolutePath, "dados.db3"));
            banco.CreateTable<Sessao>();
            return banco;
        }

        /// <summary>
        /// Outcomes: SEM_CONEXAO offline, an empty string after a 401 whose dialog is already
        /// shown, the Url on success, and CATCH plus the message for anything else, such as a 500
        /// through EnsureSuccessStatusCode.
        /// </summary>
        public async Task<string> Login(string usuario, string senha, string servicehost, string projetoNome,
                                        bool gravaDatabase, string pushid, string appid, string appidPush)
        {
            if (!auxLib.ValidarConexao()) return ConstantesGlobal.SEM_CONEXAO;
            try
            {
                var resposta = await AuxiliarLib.http.PostAsJsonAsync(servicehost + "api/login",
                    new { usuario, senha, projeto = projetoNome, pushid, appid, appidPush });
                if (resposta.StatusCode == HttpStatusCode.Unauthorized)
                {
                    auxLib.MostrarMensagemOk(ConstantesGlobal.ATENCAO, ConstantesGlobal.USUARIO_SENHA_INVALIDO);
                    return "";
                }
                resposta.EnsureSuccessStatusCode();
                var sessao = await resposta.Content.ReadFromJsonAsync<Resposta>();
                // Without gravaDatabase any earlier session stays, so AutoLogin keeps using that
                // older NIU.
                if (gravaDatabase)
                {
                    using var banco = AbrirBanco();
                    banco.InsertOrReplace(new Sessao { Id = 1, Niu = sessao.Niu });
                }
                return sessao.Url;
            }
            catch (Exception e)
            {
                return ConstantesGlobal.CATCH + e.Message;
            }
        }

        public async Task<string> AutoLogin(string servicehost, string pushid, string appid, string projetoNome, Bundle pushData)
        {
            try
            {
                Sessao sessao;
                // The database is read before the connection check, so with no session this
                // returns SEM_NIU even offline.
                using (var banco = AbrirBanco()) sessao = banco.Find<Sessao>(1);
                if (sessao == null) return ConstantesGlobal.SEM_NIU;
                if (!auxLib.ValidarConexao()) return ConstantesGlobal.SEM_CONEXAO;

                var dados = new Dictionary<string, string>();
                // Copies the push Bundle into a dictionary so it is posted as a JSON object: a=1,
                // b=2 becomes {"a":"1","b":"2"}, and a null Bundle sends {}.
                foreach (var chave in pushData?.KeySet() ?? new string[0]) dados[chave] = pushData.GetString(chave);
                var resposta = await AuxiliarLib.http.PostAsJsonAsync(servicehost + "api/autologin",
                    new { niu = sessao.Niu, pushid, appid, projeto = projetoNome, dados });
                // A 404 is treated like no session, though the kept row is not removed; other
                // failures return the ERROR_HTTP text.
                if (resposta.StatusCode == HttpStatusCode.NotFound) return ConstantesGlobal.SEM_NIU;
                if (!resposta.IsSuccessStatusCode) return ConstantesGlobal.ERROR_HTTP;
                return (await resposta.Content.ReadFromJsonAsync<Resposta>()).Url;
            }
            catch (Exception e)
            {
                return ConstantesGlobal.CATCH + e.Message;
            }
        }
    }
}
