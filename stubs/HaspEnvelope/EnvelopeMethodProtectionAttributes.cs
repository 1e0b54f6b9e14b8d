// Stand-in: the marker attribute of the HASP Envelope protector. The real protector encrypts the
// marked methods after the build; this one only marks them.
using System;

namespace Aladdin.HASP.Envelope
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class EnvelopeMethodProtectionAttributes : Attribute
    {
        public bool Protect { get; set; }
    }
}
