/// <summary>
/// Lazily creates and caches one T per closed generic type on the first read of instance.
/// </summary>
public class Singleton<T> where T : new()
{
	public static T instance
	{
		get
		{
			if (m_Instance == null)
			{
				m_Instance = (default(T) != null) ? default(T) : new T();
			}
			return m_Instance;
		}
	}

	protected static T m_Instance;
}
