namespace Renratix.Diagnostics {
	// No type of this namespace is used; files import it.
}
