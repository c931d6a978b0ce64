/*
 * Abstract base for hit-testable panels that keep the IIndexLookup given at construction and
 * return it to subclasses through GetLayoutContext.
 */
using System.Drawing;

internal abstract class InteractivePanelBase : IHitTester
{
	private IIndexLookup lookup;

	protected InteractivePanelBase(IIndexLookup lookup)
	{
		this.lookup = lookup;
	}

	public abstract bool HitTest(ref Point point);

	public abstract int GetIndex();

	protected IIndexLookup GetLayoutContext()
	{
		return this.lookup;
	}
}
