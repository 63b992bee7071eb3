namespace Renratix.Common {
	// No type of this namespace is used; files import it.
}
