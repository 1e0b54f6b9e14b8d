using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using SerialTepl.Handlers;

namespace SerialTepl.Http
{
    /// <summary>
    /// HTTP server on HttpListener: a request under http://host:port/&lt;path&gt;/ gets a new
    /// handler of the type registered for that path, and the handler's method for the verb is
    /// called.
    /// </summary>
    public class Server
    {
        private readonly Dictionary<string, Type> handlers = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        private readonly HttpListener listener = new HttpListener();
        private SemaphoreSlim workers;

        /// <param name="path">First path segment of the requests, e.g. "test" for /test.</param>
        /// <param name="handlerType">A RequestHandler with a (HttpListenerContext) constructor.</param>
        public void RegisterHandler(string path, Type handlerType)
        {
            handlers[path.Trim('/')] = handlerType;
        }

        /// <summary>
        /// Starts listening on the port on every address and returns.
        /// </summary>
        /// <param name="port">HTTP port.</param>
        /// <param name="maxWorkers">Requests handled at once; -1 for no limit.</param>
        public void Start(int port, int maxWorkers)
        {
            foreach (var path in handlers.Keys)
                listener.Prefixes.Add($"http://+:{port}/{path}/");
            workers = maxWorkers > 0 ? new SemaphoreSlim(maxWorkers) : null;
            listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "HTTP " + port }.Start();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                var context = listener.GetContext();
                workers?.Wait();
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            RequestHandler handler = null;
            try
            {
                string path = context.Request.Url.AbsolutePath.Trim('/').Split('/')[0];
                handler = (RequestHandler)Activator.CreateInstance(handlers[path], context);
                string verb = context.Request.HttpMethod;
                var method = handler.GetType().GetMethod(char.ToUpper(verb[0]) + verb.Substring(1).ToLower(), Type.EmptyTypes);
                if (method == null)
                    handler.Finish(405);
                else
                    method.Invoke(handler, null);
            }
            catch (Exception)
            {
                if (handler == null || !handler.Finished)
                {
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
            }
            finally
            {
                workers?.Release();
            }
        }
    }
}
