/// <summary>
/// Adds GetResults, which returns an IValueSource of T, to IChannelProvider.
/// </summary>
internal interface IResultSource<T> : IChannelProvider
	{
	IValueSource<T> GetResults();
	}
