/*
 * Names the two modes an import dialog runs in: import or convert.
 */
namespace HyperFlasher.SdManager.Model
{
    public enum ImportDialogMode
    {
        Import,
        Convert
    }
}
