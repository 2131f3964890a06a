// Stand-in for the DFC COM library: the base of every object it hands out. Mono makes an object
// of a class that derives from a [ComImport] class, and that registers a creation callback in its
// own static constructor, as a COM object, so Marshal.ReleaseComObject accepts it; its members
// stay plain managed code, but Mono reaches such an object only through its methods and
// properties: a field of another instance cannot be read, so what one class reads of another is
// a property.
using System.Runtime.InteropServices;

namespace Documentum.Interop.DFC
{
    [ComImport, Guid("3B803D14-FBA7-49FF-A37B-069A97B2A208")]
    public class DfComObject
    {
    }

    [ComVisible(true)]
    public sealed class DfComIdentity
    {
        /// <summary>
        /// Called from the static constructor of each concrete class.
        /// </summary>
        internal static void Register()
        {
            ExtensibleClassFactory.RegisterObjectCreationCallback(p => Marshal.GetIUnknownForObject(new DfComIdentity()));
        }
    }
}
