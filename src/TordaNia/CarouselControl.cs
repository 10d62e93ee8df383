/*
 * Simulates and draws a rotating carousel of 48 notches split evenly into pockets, with the drawer
 * opening fixed at the bottom of the drawing. GotoPocket or a click sets a target through
 * MotorPocket. A 70 ms timer then steps one notch per tick, going home to notch 0 first when the
 * move starts elsewhere. Each step raises Notch, and AtTarget is raised when a GotoPocket move
 * ends. GetStatus packs drawer, sensor, motor, pocket and position state into one to eight bytes.
 * OnPaint turns the pocket drawing with the current notch and shades it by the Open state.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.ComponentModel;
using BraraZo.Dispensing.DeviceManagement.DeviceMessages;

namespace TordaNia
{
	public class CarouselControl : System.Windows.Forms.Control
	{
		const int Notches = 48;
		/// <summary>
		/// Each notch is 7.5 degrees; OnPaint and OnClick both turn notch counts into angles with
		/// it.
		/// </summary>
		const float DegreesPerNotch = 360f / Notches;

		#region Enumerations

		/// <summary>
		/// GetStatus maps ExceptionOnEveryNotch from 0x01 here to 0x80 in status byte 0, so these
		/// bits and the status bits do not share positions.
		/// </summary>
		[Flags]
		public enum CarouselControlByte : byte
		{
			None = 0,
			ExceptionsEnabled = 0x40,
			ExceptionOnEveryNotch = 0x01
		}

		/// <summary>
		/// Carousel Status byte 0 values.
		/// </summary>
		[Flags]
		public enum CarouselStatus0 : byte
		{
			None = 0,
			ExceptionOnEveryNotch = 0x80,
			ExceptionsEnabled = 0x40,
			DrawerOpenSensor = 0x20,
			DrawerLatchSensor = 0x10,
			NotchSensor = 0x08,
			HomeSensor = 0x04,
			Solenoid = 0x02,
			DrawerOpen = 0x01,
		}

		/// <summary>
		/// Carousel Status byte 1 values.
		/// </summary>
		[Flags]
		public enum CarouselStatus1 : byte
		{
			None = 0,
			MotorOn = 0x80,
			MotorDirectionCW = 0x40,
			Unused = 0x20,
			ErrorNotchMissed = 0x10,
			ErrorMissedCount = 0x08,
			ErrorNotHome = 0x04,
			ErrorMotorTimeout = 0x02,
			ErrorDrawerOpen = 0x01,
		}

		#endregion

		#region Data members

		private Timer motor;
		private System.ComponentModel.IContainer components;

		private int pockets = 4;
		/// <summary>
		/// sweep is the angle of one pocket and must match pockets; only the Pockets setter keeps
		/// the two in step.
		/// </summary>
		private float sweep = 90F;
		/// <summary>
		/// Position in 0..47; notch 0 is home and sets the home sensor bit.
		/// </summary>
		private int currentNotch = 0;
		private int targetNotch = 0;
		/// <summary>
		/// targetNotch is where the move ends; gotoNotch is the leg now under way, which is home
		/// (0) first whenever a move starts away from home.
		/// </summary>
		private int gotoNotch;
		/// <summary>
		/// One notch per tick, +1 or -1; +1 is reported as clockwise.
		/// </summary>
		private int motorDirection = 1;
		private OpenType open;
		private OpenType drawerControl;
		private CarouselControlByte controlByte = CarouselControlByte.ExceptionsEnabled;
		private bool locked = true;
		/// <summary>
		/// Set only for moves from GotoPocket, so moves started by a click raise no AtTarget event.
		/// </summary>
		private bool generateAtTargetEvent;

		#endregion

		/// <summary>
		/// Construct the control and initialize the locals.
		/// </summary>
		public CarouselControl()
		{
			InitializeComponent();
			this.SetStyle(ControlStyles.UserPaint |
						  ControlStyles.AllPaintingInWmPaint |
						  ControlStyles.DoubleBuffer, true);
		}

		[Browsable(false)]
		public byte[] GetStatus(int byteCount)
		{
			// Null for counts outside 1 to 8; otherwise the array holds exactly byteCount bytes.
			if (byteCount < 1 || byteCount > 8)
				return null;

			byte currentPocket = (byte)NotchToPocket(currentNotch);
			// Two counts per notch, so the highest notch, 47, gives 94, which still fits a byte.
			byte positionCounter = (byte)(currentNotch * 2);
			CarouselStatus0 status0 = CarouselStatus0.None;
			CarouselStatus1 status1 = CarouselStatus1.None;
			ArrayList status = new ArrayList(byteCount);
			if ((this.controlByte & CarouselControlByte.ExceptionsEnabled) != 0)
				status0 |= CarouselStatus0.ExceptionsEnabled;
			if ((this.controlByte & CarouselControlByte.ExceptionOnEveryNotch) != 0)
				status0 |= CarouselStatus0.ExceptionOnEveryNotch;
			if (this.open != OpenType.None)
				status0 |= CarouselStatus0.DrawerOpenSensor | CarouselStatus0.DrawerOpen;
			// The latch and notch sensors are reported as always active.
			status0 |= CarouselStatus0.DrawerLatchSensor;
			status0 |= CarouselStatus0.NotchSensor;
			if (currentNotch == 0)
				status0 |= CarouselStatus0.HomeSensor;
			status.Add((byte)status0);
			if (byteCount > 1)
			{
				if (this.motor.Enabled)
				{
					status1 |= CarouselStatus1.MotorOn;
					if (this.motorDirection == 1)
						status1 |= CarouselStatus1.MotorDirectionCW;
				}
				status.Add((byte)status1);
				if (byteCount > 2)
				{
					status.Add(currentPocket);
					if (byteCount > 3)
					{
						status.Add(positionCounter);
						if (byteCount > 4)
							status.AddRange(Array.CreateInstance(typeof(byte), byteCount - 4));
					}
				}
			}

			return (byte[])status.ToArray(typeof(byte));
		}

		[Browsable(false)]
		public bool Locked
		{
			get { return locked; }
			set { locked = value; }
		}

		[Browsable(false)]
		public int Pockets
		{
			get
			{
				return this.pockets;
			}
			set
			{
				this.pockets = value;
				// Integer division: 4 pockets give 90, 7 give 51, and 0 throws
				// DivideByZeroException.
				this.sweep = 360 / this.pockets;
				Invalidate();
			}
		}

		[Browsable(false)]
		public OpenType Open
		{
			get
			{
				return this.open;
			}

			set
			{
				this.open = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Write-only; its bits read back through 0x40 and 0x80 of GetStatus byte 0.
		/// </summary>
		[Browsable(false)]
		public CarouselControlByte ControlByte
		{
			set
			{
				this.controlByte = value;
			}
		}

		#region Serialization
		public void SaveState(SerializationInfo info)
		{
			info.AddValue("Pockets", this.pockets);
		}

		public void LoadState(SerializationInfo info)
		{
			// Goes through the Pockets setter so that sweep is recomputed and the control
			// repaints.
			this.Pockets = (int)info.GetValue("Pockets", typeof(int));
		}
		#endregion

		#region Event Delegates
		public event CarouselEventHandler AtTarget;
		public event CarouselEventHandler Notch;
		#endregion

		#region Event Handling

		/// <summary>
		/// Returns the zero-based pocket whose first notch this is, else 0xFF. With 4 pockets there
		/// are 12 notches per pocket: notch 24 gives 2, and notch 5 gives 0xFF.
		/// </summary>
		private int NotchToPocket(int notch)
		{
			int pocket = 0xFF;  // MD states 255 for a non-pocket notch.
			int notchesPerPocket = Notches / this.pockets;
			if (notch == 0)
				pocket = 0;
			else if (notch % notchesPerPocket == 0)
				pocket = notch / notchesPerPocket;
			return pocket;
		}

		/// <summary>
		/// Takes a one-based pocket, unlike NotchToPocket's zero-based result: with 4 pockets,
		/// pocket 3 is notch 12 * 2 = 24.
		/// </summary>
		private int PocketToNotch(int pocket)
		{
			return Notches / this.pockets * (pocket - 1);
		}

		/// <summary>
		/// pocket0 is zero-based. The move is refused while the drawer is open, and the drawer
		/// control value is kept for the args of later AtTarget and Notch events.
		/// </summary>
		public ErrorCode GotoPocket(int drawerControl, int pocket0)
		{
			if (pocket0 < 0 || pocket0 > this.pockets - 1)
				return ErrorCode.IllegalValue;

			if (this.open != OpenType.None)
				return ErrorCode.DrawerOpen;

			this.drawerControl = (OpenType)drawerControl;
			MotorPocket(pocket0 + 1, true);
			return ErrorCode.Success;
		}

		private void MotorPocket(int pocket, bool generateAtTargetEvent)
		{
			this.targetNotch = PocketToNotch(pocket);
			// Example: moving from notch 12 to pocket 4 (notch 36) first goes to 0, and motor_Tick
			// then starts the leg to 36; from notch 0 the move goes straight to the target.
			this.gotoNotch = (this.currentNotch == 0) ? this.targetNotch : 0;
			this.generateAtTargetEvent = generateAtTargetEvent;
			// There is nothing to move, so AtTarget fires at once.
			if (this.currentNotch == 0 && this.targetNotch == 0)
				OnAtTarget();
			else
				StartMotor();
		}

		private void OnAtTarget()
		{
			if (!this.generateAtTargetEvent)
				return;

			if (this.AtTarget != null)
			{
				CarouselEventArgs e = new CarouselEventArgs(null, this.drawerControl);
				this.AtTarget(this, e);
			}

			// The flag is cleared after firing, so one GotoPocket yields at most one AtTarget.
			this.generateAtTargetEvent = false;
		}

		delegate void voidVoidDelegate();

		private void StartMotor()
		{
			/* Start the motor on the UI thread. */
			if (this.InvokeRequired)
			{
				// Invoke blocks the caller until StartMotor has run on the thread that owns the
				// control, where the timer is then started.
				Invoke(new voidVoidDelegate(StartMotor));
				return;
			}

			int notchesToMove;
			notchesToMove = this.gotoNotch - this.currentNotch;
			if (notchesToMove < 0)  // delta between notches does not wrap.
				notchesToMove += Notches;
			// Takes the shorter way round: from 40 to 0 is 8 notches forward, so +1; from 5 to 0
			// is 43 forward, more than 24, so -1.
			this.motorDirection = (notchesToMove <= Notches / 2) ? 1 : -1;

			if (this.motorDirection != 0)
				this.motor.Start();
		}

		private void motor_Tick(object sender, System.EventArgs e)
		{
			// Wraps the position into 0..47 in both directions.
			this.currentNotch += this.motorDirection;
			if (this.currentNotch < 0)
				this.currentNotch = Notches - 1;
			else if (this.currentNotch > Notches - 1)
				this.currentNotch = 0;

			// The four status bytes are taken after the step, so they report the new notch.
			if (this.Notch != null)
				this.Notch(this, new CarouselEventArgs(GetStatus(4), this.drawerControl));

			if (this.currentNotch == this.gotoNotch)
			{
				this.motor.Stop();
				// Reaching home on the first leg of a two-leg move starts the second leg instead
				// of ending the move.
				if (this.currentNotch != this.targetNotch)
				{
					this.gotoNotch = this.targetNotch;
					StartMotor();
				}
				else
					OnAtTarget();
			}

			// Repaints so that the drawing turns with the new notch.
			Invalidate();
		}

		protected override void OnClick(System.EventArgs e)
		{
			/* The locked boolean will allow the UI thread to stop the press
			 * from affecting the control....typically for dialog dismiss. */
			if (this.locked || this.motor.Enabled)
				return;

			/* On click handler to detect user driven pocket change. */
			base.OnClick (e);

			Point p = PointToClient(Control.MousePosition);
			p.Offset(-(ClientRectangle.Width / 2), -(ClientRectangle.Height / 2));
			// Computes the click's angle around the centre, in screen degrees clockwise from the
			// right, less the current rotation and the start angle of the bottom pocket.
			double angle = Math.Atan2(p.Y, p.X) * 180 / Math.PI - (this.currentNotch * DegreesPerNotch +
															       90 -
														           this.sweep / 2);
			angle = Math.IEEERemainder(angle, 360);
			if (angle < 0)
				angle += 360;
			// With 4 pockets at notch 0, a click below the centre gives 90 - 45 = 45, which is
			// pocket 1. A click to the right gives -45, wrapped to 315, so 4, mirrored to 4 - 4 +
			// 2 = 2. This matches the labels, which run counterclockwise.
			int pocket = (int)(angle / this.sweep) + 1;
			if (pocket != 1)
				pocket = this.pockets - pocket + 2;

			// Clicking the pocket already at the drawer does nothing.
			if (PocketToNotch(pocket) != this.currentNotch)
				MotorPocket(pocket, false);
		}

		#endregion

		#region Events

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.motor = new System.Windows.Forms.Timer(this.components);

			// 
			// motor
			// 
			this.motor.Interval = 70;
			this.motor.Tick += new System.EventHandler(this.motor_Tick);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			Graphics gr = e.Graphics;
			Font f = new Font("Arial", 16);
			Rectangle rect = this.ClientRectangle;
			rect.Width--;
			rect.Height--;

			/* Draw a rectangle in the color of the drawer state. */
			gr.DrawRectangle(this.open == OpenType.Unlock ? Pens.Green : Pens.Black, rect);

			RectangleF relative;
			relative = rect;
			SizeF size = relative.Size;
			PointF center = size.ToPointF();
			gr.TranslateTransform(center.X / 2, center.Y / 2);
			// Rotates the whole drawing by the carousel position so the pockets turn with the
			// motor.
			gr.RotateTransform(this.currentNotch * DegreesPerNotch);
			relative.Offset(-(center.X / 2), -(center.Y / 2));

			/* Go fill some pies......if we have an even number of pockets, rotate*/
			float offset = ((this.pockets / 2) % 2 == 0) ? this.sweep / 2 : 0;
			RectangleF innerRect = RectangleF.Inflate(relative, -1, -1);
			Pen pen = new Pen(Color.Blue, 2);
			for (int index = 0; index < this.pockets; ++index)
				gr.DrawPie(pen, innerRect, index * this.sweep - offset, this.sweep);
			pen.Dispose();

			/* Create and format strings to draw the pocket numbers. Rotate 
			 * in the pocket positions and write the number. */
			StringFormat format = new StringFormat();
			format.LineAlignment = format.Alignment = StringAlignment.Center;
			for (int index = 0; index < this.pockets; ++index)
			{
				String s = (index + 1).ToString();
				SizeF numberSize = gr.MeasureString(s, f);
				RectangleF drawRect = new RectangleF(new PointF(0, 0), numberSize);
				// Places the label below the centre, inside its pie; the turn below then moves the
				// next label one pocket counterclockwise.
				drawRect.Offset(-(numberSize.Width / 2), center.Y / 2 - numberSize.Height * 2);
				gr.DrawString(s, f, Brushes.Black, drawRect, format);

				gr.RotateTransform(-this.sweep);
			}

			/* Clean up after drawing the numbers. */
			f.Dispose();
			format.Dispose();

			/* Reset our transforms before drawing....we apply addition transforms when drawing the pie. */
			gr.ResetTransform();
			// When unlocked, only a dashed outline of the bottom pocket is drawn, and the hatched
			// overlay is skipped.
			if (this.open == OpenType.Unlock)
			{
				gr.TranslateTransform(center.X / 2, center.Y / 2);
				pen = new Pen(Color.Black, 2);
				pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
				gr.DrawPie(pen, innerRect, 90 - this.sweep / 2, this.sweep);
				pen.Dispose();
				return;
			}

			// Otherwise an overlay is built off screen: a faint hatch over the whole control, with
			// the bottom pocket outlined.
			Bitmap virtualBitmap = new Bitmap(ClientRectangle.Width, ClientRectangle.Height, gr); // virtual backing store
			// off the controls graphics
			Graphics virtualGraphics = Graphics.FromImage(virtualBitmap);
			System.Drawing.Drawing2D.HatchBrush bNormal = new System.Drawing.Drawing2D.HatchBrush(System.Drawing.Drawing2D.HatchStyle.Percent50, Color.FromArgb(25, 200, 200, 200));
			virtualGraphics.FillRectangle(bNormal, this.ClientRectangle);
			virtualGraphics.TranslateTransform(center.X / 2, center.Y / 2);

			// Tomato marks the bottom pocket so the remap below turns it transparent, leaving that
			// pocket unhatched while the drawer is open.
			if (this.open != OpenType.None)
				virtualGraphics.FillPie(Brushes.Tomato, Rectangle.Truncate(innerRect), 90 - this.sweep / 2, this.sweep);
			// Uses a green outline for Pop and red for every other state.
			pen = new Pen(this.open == OpenType.Pop ? Color.Green : Color.Red, 2);
			virtualGraphics.DrawPie(pen, innerRect, 90 - this.sweep / 2, this.sweep);
			pen.Dispose();
			virtualGraphics.Dispose();
			bNormal.Dispose();

			ColorMap colorMap = new ColorMap();
			colorMap.OldColor = Color.Tomato;
			colorMap.NewColor = Color.Transparent;
			ImageAttributes ia = new ImageAttributes();
			ia.SetRemapTable(new ColorMap[] { colorMap },
							 ColorAdjustType.Bitmap);
			// Draws the overlay inset by one pixel so the border rectangle stays visible.
			gr.DrawImage(virtualBitmap, Rectangle.Inflate(ClientRectangle, -1, -1), 0, 0, virtualBitmap.Width,
				virtualBitmap.Height, GraphicsUnit.Pixel, ia);
			ia.Dispose();
			virtualBitmap.Dispose();
		}
		#endregion
	}
}
