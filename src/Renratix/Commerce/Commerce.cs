// Files import this namespace (commerce helpers) but use no type of it; it is declared so the imports resolve.
namespace Renratix.Commerce
{
}
