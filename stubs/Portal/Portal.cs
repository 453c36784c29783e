/*
 * Stand-in of the portal: its service and its web app, answered by the request's Host, as the
 * device's HTTP proxy. Service hosts (servico.*): POST api/login, api/autologin, api/lembrarsenha
 * with JSON, users from usuarios.json, sessions (NIU) in memory. App hosts (app.*, m.*): any page is
 * a small HTML page titled with its path, ?dl=1 a small PDF, /Home/Logoff?niu= closes the session
 * and redirects to the root. Any other host drops the connection, as an unknown host would.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Portal
{
    public record Conta(string Usuario, string Senha, string Email);

    public record Pedido(string Usuario, string Senha, string Projeto, string Niu, string Email, Dictionary<string, string> Dados);

    public static class PortalServer
    {
        /// <summary>Starts the portal on a free loopback port and returns its address.</summary>
        public static string Start()
        {
            var usuarios = JsonSerializer.Deserialize<List<Conta>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "usuarios.json")), JsonSerializerOptions.Web);
            var sessoes = new ConcurrentDictionary<string, string>();
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.Urls.Add("http://127.0.0.1:0");
            app.Run(async ctx =>
            {
                var host = ctx.Request.Host.Host;
                var path = ctx.Request.Path.Value;
                if (host.StartsWith("servico."))
                {
                    var pedido = await ctx.Request.ReadFromJsonAsync<Pedido>();
                    var projeto = "http://" + host.Replace("servico.", "app.") + "/" + pedido.Projeto + "/";
                    if (path == "/api/login" && usuarios.Any(u => u.Usuario == pedido.Usuario && u.Senha == pedido.Senha))
                    {
                        var niu = Guid.NewGuid().ToString("N");
                        sessoes[niu] = projeto;
                        await ctx.Response.WriteAsJsonAsync(new { niu, url = projeto + "Home/Index?niu=" + niu });
                    }
                    else if (path == "/api/autologin" && pedido.Niu != null && sessoes.TryGetValue(pedido.Niu, out var raiz))
                        await ctx.Response.WriteAsJsonAsync(new { url = raiz + (pedido.Dados?.GetValueOrDefault("pagina") ?? "Home/Index") + "?niu=" + pedido.Niu });
                    else if (path == "/api/lembrarsenha" && usuarios.Any(u => u.Email == pedido.Email))
                        ctx.Response.StatusCode = 200;
                    else if (path == "/api/lembrarsenha")
                    {
                        ctx.Response.StatusCode = 404;
                        await ctx.Response.WriteAsJsonAsync(new { mensagem = "E-mail não cadastrado." });
                    }
                    else ctx.Response.StatusCode = path == "/api/login" ? 401 : 404;
                }
                else if (host.StartsWith("app.") || host.StartsWith("m."))
                {
                    if (path.EndsWith("/Home/Logoff"))
                    {
                        sessoes.TryRemove(ctx.Request.Query["niu"].ToString(), out _);
                        ctx.Response.Redirect("http://" + host + "/");
                    }
                    else if (ctx.Request.Query["dl"] == "1")
                        await Results.Bytes("%PDF-1.4\n%%EOF\n"u8.ToArray(), "application/pdf").ExecuteAsync(ctx);
                    else
                        await Results.Content($"<html><head><title>{path}</title></head><body>{host}{path}</body></html>", "text/html").ExecuteAsync(ctx);
                }
                else ctx.Abort();
            });
            app.StartAsync().GetAwaiter().GetResult();
            return app.Urls.First();
        }
    }
}
