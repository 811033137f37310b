// Stand-in for the shop's HTTP API (server side of the app): the host. It binds the address,
// collapses repeated slashes in the path ("//application_v2/..."), gathers the query and form
// fields and hands the request to ShopApi.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Vallaza.ShopServer
{
    public sealed class ShopServerApp : IDisposable
    {
        private readonly WebApplication app;

        private ShopServerApp(WebApplication app, Shop shop)
        {
            this.app = app;
            Shop = shop;
        }

        /// <summary>The base address the server listens on, with a trailing slash.</summary>
        public string BaseAddress { get; private set; }

        /// <summary>The live state: catalogue, users, orders, payments, call-back requests.</summary>
        public Shop Shop { get; }

        /// <summary>Binds the address (port 0 picks a free one) and returns when listening.</summary>
        public static ShopServerApp Start(string url = "http://127.0.0.1:0", string dataFile = null)
        {
            var shop = Shop.Load(dataFile ?? Path.Combine(AppContext.BaseDirectory, "shop.json"));
            var api = new ShopApi(shop);
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = new string[0], ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            app.Run(context => Serve(api, context));
            app.StartAsync().GetAwaiter().GetResult();
            var server = new ShopServerApp(app, shop);
            server.BaseAddress = app.Urls.First().TrimEnd('/') + "/";
            return server;
        }

        private static async Task Serve(ShopApi api, HttpContext context)
        {
            var request = context.Request;
            var path = Regex.Replace(request.Path.Value ?? "/", "/{2,}", "/");
            var fields = new Dictionary<string, string>();
            foreach (var pair in request.Query)
                fields[pair.Key] = pair.Value.ToString();
            if (request.HasFormContentType)
            {
                var form = await request.ReadFormAsync();
                foreach (var pair in form)
                    fields[pair.Key] = pair.Value.ToString();
            }
            var origin = request.Scheme + "://" + request.Host.Value;
            var reply = api.Handle(request.Method, path, fields, origin);
            context.Response.StatusCode = reply.Status;
            if (reply.Location != null)
                context.Response.Headers.Location = reply.Location;
            context.Response.ContentType = reply.ContentType;
            await context.Response.WriteAsync(reply.Body);
        }

        public void WaitForShutdown()
        {
            app.WaitForShutdown();
        }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
        }
    }

    public static class Program
    {
        /// <summary>dotnet run --project stubs/ShopServer -- --urls http://127.0.0.1:5080</summary>
        public static void Main(string[] args)
        {
            var url = "http://127.0.0.1:5080";
            var at = Array.IndexOf(args, "--urls");
            if (at >= 0 && at + 1 < args.Length)
                url = args[at + 1];
            using (var server = ShopServerApp.Start(url))
            {
                Console.WriteLine("Shop server listening on " + server.BaseAddress);
                server.WaitForShutdown();
            }
        }
    }
}
