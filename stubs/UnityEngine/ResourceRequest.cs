// Stand-in for UnityEngine.ResourceRequest: Resources.LoadAsync's result, done at once.
namespace UnityEngine
{
	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;

		public Object asset
		{
			get { return m_Asset; }
		}
	}
}
