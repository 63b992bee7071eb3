namespace Renratix.Networking {
	// No type of this namespace is used; files import it.
}
