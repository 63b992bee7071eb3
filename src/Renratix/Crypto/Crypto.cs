// Files import this namespace (save checksums and encryption) but use no type of it; it is declared so the imports resolve.
namespace Renratix.Crypto
{
}
