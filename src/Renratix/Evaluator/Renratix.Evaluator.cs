namespace Renratix.Evaluator {
	// No type of this namespace is used; files import it.
}
