// Files import this namespace (test helpers) but use no type of it; it is declared so the imports resolve.
namespace Renratix.Testing
{
}
