/// <summary>
/// Wraps an Action multicast that starts with an empty delegate, so Run works with no subscribers.
/// </summary>
public class SimpleEvent
{
	private System.Action m_Delegate = delegate{ };

	public void Add(System.Action aDelegate)
	{
		m_Delegate += aDelegate;
	}

	public void Remove(System.Action aDelegate)
	{
		m_Delegate -= aDelegate;
	}

	public void Run()
	{
		m_Delegate();
	}
}
