// Stand-in: the base of every stand-in host object. The add-in releases each host object it gets
// with Marshal.ReleaseComObject, which Mono allows only on COM objects; a class derived from a
// [ComImport] class and given an object-creation callback is one. Such an object is a proxy: a
// member runs on the stand-in itself only when called through the proxy (callvirt). A call that C#
// makes without it, `x?.Member` or a delegate made from `x.Member`, runs the member on the proxy,
// whose memory holds none of the stand-in's fields, and fails at random once a collection has moved
// objects: call stand-ins directly or through a lambda.
using System;
using System.Runtime.InteropServices;

namespace VBEHost
{
    [ComImport]
    [Guid("7D3F1E2A-4B5C-4D6E-8F90-1A2B3C4D5E6F")]
    public class ComObjectRoot
    {
    }

    public abstract class ComObject : ComObjectRoot
    {
        /// <summary>
        /// Called from each stand-in class's static constructor: Mono keeps the callback for the
        /// class whose static constructor calls it.
        /// </summary>
        protected static void RegisterComClass()
        {
            ExtensibleClassFactory.RegisterObjectCreationCallback(
                aggregator => Marshal.GetIUnknownForObject(new object()));
        }
    }
}
