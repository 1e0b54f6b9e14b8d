using System.Net;

namespace SerialTepl.Handlers
{
    /// <summary>
    /// Handles one HTTP request. The server creates a handler per request and calls the method
    /// named after its verb (Post for POST); an unhandled verb is answered 405.
    /// </summary>
    public abstract class RequestHandler
    {
        protected RequestHandler(HttpListenerContext context)
        {
            Context = context;
        }

        public HttpListenerContext Context { get; }

        public HttpListenerRequest Request => Context.Request;

        /// <summary>
        /// true once Finish has sent the reply.
        /// </summary>
        public bool Finished { get; private set; }

        public virtual void Post()
        {
            Finish(405);
        }

        /// <summary>
        /// Sends the reply with the status code and an empty body.
        /// </summary>
        public void Finish(int statusCode)
        {
            Finished = true;
            Context.Response.StatusCode = statusCode;
            Context.Response.Close();
        }
    }
}
