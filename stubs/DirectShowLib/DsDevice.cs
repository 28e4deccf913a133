// Stand-in for DirectShowLib: the capture-device handle WPFMediaKit hands out; no device is ever found, so none is made.
namespace DirectShowLib
{
    public class DsDevice : System.IDisposable
    {
        DsDevice() { }

        public void Dispose() { }
    }
}
