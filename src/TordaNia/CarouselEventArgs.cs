using System;

namespace TordaNia
{
	public class CarouselEventArgs : EventArgs
	{
		/// <summary>
		/// Construct a new instance.
		/// </summary>
		public CarouselEventArgs() {return;}

		/// <summary>
		/// Construct a new instance.
		/// </summary>
		/// <param name="status">The current status of the carousel</param>
		/// <param name="control">The state of the drawer</param>
		public CarouselEventArgs(Byte[] status, OpenType control)
		{
			// Stores the caller's array reference, so later changes to its elements show through
			// here.
			this.status = status;
			this.drawerControl = control;
		}

		/// <summary>
		/// An empty carousel event args.
		/// </summary>
		public static readonly CarouselEventArgs Empty = new CarouselEventArgs();

		/// <summary>
		/// Defines the current status of the carousel.
		/// </summary>
		public readonly Byte[] status;

		/// <summary>
		/// Indicates the state of the drawer.
		/// </summary>
		public OpenType drawerControl;
	}
}
