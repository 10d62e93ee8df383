/*
 * Immutable event payload that pairs a position and a status byte with a Cubie; Empty is one
 * shared instance holding 0, null and 0.
 */
using System;

namespace TordaNia
{
	public class MoabEvent : EventArgs {
		public readonly int position1;
		public readonly Cubie cubie;
		public readonly byte status;

		public MoabEvent() {}

		public MoabEvent(int position1, Cubie cubie, byte status) {
			this.position1 = position1;
			this.cubie = cubie;
			this.status = status;
		}
		
		public static readonly MoabEvent Empty = new MoabEvent();
	}

}
