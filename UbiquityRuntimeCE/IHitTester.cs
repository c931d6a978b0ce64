/*
 * Tests a Point passed by ref, so an implementation can change the caller's point.
 */
using System.Drawing;
internal interface IHitTester
	{
	bool HitTest(ref Point coordinates);
	int GetIndex();
	}
