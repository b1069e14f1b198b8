// Stands in for DotNetZip's Ionic.Zip.ZipException (small working replacement of DotNetZip; the served
// DotNetZip package has no net35 build): a malformed or unsupported archive.
using System;

namespace Ionic.Zip
{
    public class ZipException : Exception
    {
        public ZipException(string message) : base(message) { }
    }
}
