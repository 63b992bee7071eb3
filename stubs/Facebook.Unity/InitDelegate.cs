// Stand-in for Facebook.Unity.InitDelegate (Facebook SDK): called when the SDK has started.
namespace Facebook.Unity
{
	public delegate void InitDelegate();
}
