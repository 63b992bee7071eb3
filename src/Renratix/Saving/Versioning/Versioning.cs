// Files import this namespace (save-format upgrades) but use no type of it; it is declared so the imports resolve.
namespace Renratix.Saving.Versioning
{
}
