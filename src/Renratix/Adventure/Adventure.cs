// Files import this namespace (adventure items) but use no type of it; it is declared so the imports resolve.
namespace Renratix.Adventure
{
}
