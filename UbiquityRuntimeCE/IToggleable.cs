/// <summary>
/// Reads and sets one active state through a getter and a setter method.
/// </summary>
internal interface IToggleable
	{
	bool IsActive();
	void SetActive(bool setting);
	}
