/*
 * Adapts an HTTP response's output stream to the COM stream wrapper that the repository writes
 * into, and refuses writes once the client has disconnected.
 */
using System;
using System.Web;
using System.Runtime.InteropServices;
using LNRASComLib;


namespace SelriFen
{
    public class IHttpResponseIStreamWrapper : IStreamWrapper
    {
        private HttpResponse m_HttpResponse;

        public IHttpResponseIStreamWrapper(HttpResponse httpResponse)
            : base(httpResponse.OutputStream)
        {
  
            m_HttpResponse = httpResponse;


        }

        public override void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            if (m_HttpResponse.IsClientConnected)
            {
                base.Write(pv, cb, pcbWritten);
            }
            else
            {
                // A disconnected client turns the write into an ExternalException carrying
                // STG_E_INVALIDFUNCTION, so the repository's write fails instead of going to a
                // closed connection.
                throw new ExternalException(null, IStreamWrapper.STG_E_INVALIDFUNCTION);
            }
        }
    } // class IHttpResponseIStreamWrapper
} // SelriFen
