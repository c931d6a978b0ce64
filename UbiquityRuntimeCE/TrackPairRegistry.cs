/*
 * Builds pairs of native track handles from two ProfileMatchers through one shared RecordBuilder.
 * Every pair is kept in a list, so that Dispose can release the builder and then each pair handed
 * out.
 */
using System;
using System.Collections.Generic;

internal sealed class TrackPairRegistry : IDisposable
{
	private RecordBuilder builder;

	private List<DriverNative.TrackPair> pairs;

	public TrackPairRegistry()
	{
		this.builder = new RecordBuilder();
		this.pairs = new List<DriverNative.TrackPair>();
	}

	public DriverNative.TrackPair CreatePair(ProfileMatcher first, ProfileMatcher second)
	{
		DriverNative.TrackHandle firstHandle = this.builder.BuildRecord(first);
		DriverNative.TrackHandle secondHandle = this.builder.BuildRecord(second);
		DriverNative.TrackPair pair = new DriverNative.TrackPair(ref firstHandle, ref secondHandle);
		this.pairs.Add(pair);
		return pair;
	}

	public void Dispose()
	{
		this.builder.Dispose();
		foreach (DriverNative.TrackPair pair in this.pairs)
		{
			pair.Dispose();
		}
	}
}
