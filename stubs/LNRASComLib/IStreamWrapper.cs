// Stand-in for the repository server's COM library LNRASComLib (not the real library):
// an IStream over a .NET Stream, as the pages hand it to LNRASMgr.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace LNRASComLib
{
    public class IStreamWrapper : IStream
    {
        public const int STG_E_INVALIDFUNCTION = unchecked((int)0x80030001);

        protected Stream stream;

        public IStreamWrapper(Stream stream)
        {
            this.stream = stream;
        }

        public virtual void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int iRead = 0, n;
            while (iRead < cb && (n = stream.Read(pv, iRead, cb - iRead)) > 0)
                iRead += n;
            if (pcbRead != IntPtr.Zero)
                Marshal.WriteInt32(pcbRead, iRead);
        }

        public virtual void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            if (cb > 0) // Mono's response stream refuses an empty write
                stream.Write(pv, 0, cb);
            if (pcbWritten != IntPtr.Zero)
                Marshal.WriteInt32(pcbWritten, cb);
        }

        public void Clone(out IStream ppstm) { throw new ExternalException(null, STG_E_INVALIDFUNCTION); }
        public void Commit(int grfCommitFlags) { stream.Flush(); }
        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new ExternalException(null, STG_E_INVALIDFUNCTION); }
        public void LockRegion(long libOffset, long cb, int dwLockType) { throw new ExternalException(null, STG_E_INVALIDFUNCTION); }
        public void Revert() { throw new ExternalException(null, STG_E_INVALIDFUNCTION); }
        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) { throw new ExternalException(null, STG_E_INVALIDFUNCTION); }
        public void SetSize(long libNewSize) { throw new ExternalException(null, STG_E_INVALIDFUNCTION); }
        public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag) { throw new ExternalException(null, STG_E_INVALIDFUNCTION); }
        public void UnlockRegion(long libOffset, long cb, int dwLockType) { throw new ExternalException(null, STG_E_INVALIDFUNCTION); }
    } // class IStreamWrapper
} // LNRASComLib
