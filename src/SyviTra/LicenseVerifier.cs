/*
 * Abstract base; subclasses implement VerifyAndModify, which takes no arguments.
 */
namespace SyviTra
{
    internal abstract class LicenseVerifier
    {
        internal abstract void VerifyAndModify();
    }
}
