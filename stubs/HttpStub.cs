// Part of the server stand-ins in stubs/: the loop that answers one request after another on
// this machine's address, until the stand-in is disposed.
using System;
using System.Net;
using System.Threading;

namespace Stubs
{
    public abstract class HttpStub : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        protected HttpStub(string prefix)
        {
            listener.Prefixes.Add(prefix);
        }

        protected void start()
        {
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        protected abstract void answer(HttpListenerContext context);

        protected virtual void fail(HttpListenerContext context, Exception error)
        {
            context.Response.StatusCode = 500;
        }

        private void serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    try
                    {
                        answer(context);
                    }
                    catch (Exception e)
                    {
                        fail(context, e);
                    }
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // The answer could not be sent (the client went away): only this request ends.
                    context.Response.Abort();
                }
            }
        }
    }
}
