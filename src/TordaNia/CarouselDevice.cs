/*
 * Simulates a carousel on the Pyxi bus. The host's command handlers drive a CarouselControl, which
 * turns to a pocket and raises Notch and AtTarget events; the device turns these into exceptions
 * sent through its Connector. The drawer state lives in carouselControl.Open, and SetOpen is the
 * only place in this class that sets it, keeping the lock, the button and the status change in
 * step. Serialization writes the control's state after the base data, and on load restores it
 * after CommonInit has built the controls.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace TordaNia
{
	/// <summary>
	/// A carousel drawer: the host rotates a pocket to the front and pops or unlocks the drawer there
	/// (CarouselControl).
	/// </summary>
	[Serializable]
	[Device(DeviceDomainFlags.ControlPoint, 0x10, "Carousel", DeviceBusType.PyxiBus)]
	public class CarouselDevice : DeviceControl, ILockDevice
	{
		/// <summary>
		/// Index i here matches item i of comboBoxPockets, which lists the same four counts, so one
		/// index converts a count either way.
		/// </summary>
		private static readonly int[] pocketCounts = { 2, 4, 8, 12 };

		private System.Windows.Forms.Label labelPockets;
		private System.Windows.Forms.ComboBox comboBoxPockets;
		private System.Windows.Forms.Button buttonOpenClosed;
		private TordaNia.CarouselControl carouselControl;

		#region Serialization

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			carouselControl.SaveState(info);
		}

		public CarouselDevice(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// CommonInit must run before LoadState, because carouselControl does not exist until
			// InitializeComponent creates it.
			CommonInit();
			carouselControl.LoadState(info);
			// This is applied again so the combo box shows the loaded count; the call in
			// CommonInit saw only the default.
			Pockets = carouselControl.Pockets;
		}

		#endregion

		#region Construction

		public CarouselDevice()
		{
			CommonInit();
		}

		public CarouselDevice(uint DeviceID, DeviceAttribute attr)
			: base(DeviceID, attr)
		{
			CommonInit();
		}

		private void CommonInit()
		{
			InitializeComponent();
			carouselControl.AtTarget += new CarouselEventHandler(carouselControl_AtTarget);
			carouselControl.Notch += new CarouselEventHandler(carouselControl_Notch);
			Pockets = carouselControl.Pockets;
		}

		#endregion

		/// <summary>
		/// The number of pockets: 2, 4, 8 or 12.
		/// </summary>
		public int Pockets
		{
			get { return carouselControl.Pockets; }
			set
			{
				carouselControl.Pockets = value;
				// IndexOf gives -1 for a count not in the table, which clears the selection; the
				// SelectedIndexChanged handler ignores -1, so the control keeps the value set
				// above.
				comboBoxPockets.SelectedIndex = Array.IndexOf(pocketCounts, value);
			}
		}

		public void OpenIfUnlocked()
		{
			// The drawer pops only when it is unlocked; a closed or already popped drawer is left
			// alone.
			if (carouselControl.Open == OpenType.Unlock)
				OpenDrawer();
		}

		public override void CloseAll()
		{
			// Only a popped drawer is closed; an unlocked drawer stays unlocked.
			if (carouselControl.Open == OpenType.Pop)
				CloseDrawer();
		}

		protected override void ForceOpen()
		{
			// This opens from both None and Unlock and sends DeviceOpened; a drawer that is
			// already popped sends nothing.
			if (carouselControl.Open != OpenType.Pop)
				OpenDrawer();
		}

		#region Command Handlers

		/// <summary>
		/// Go to pocket: arguments drawer control (OpenType at the pocket), pocket (0 based).
		/// </summary>
		public void DCHGotoPocket(byte[] commandMessage)
		{
			ErrorCode ec;
			// A configured Open failure replaces the move with its error code. Otherwise the
			// arguments start at byte 2, and the reply is sent in both cases.
			if (!failureConditions.ShouldFail(DeviceFailureType.Open, out ec))
				ec = carouselControl.GotoPocket(commandMessage[2], commandMessage[3]);
			Connector.SendCommandReply(ec);
		}

		/// <summary>
		/// Status: argument the number of status bytes (1 to 8).
		/// </summary>
		public void DCHGetStatus(byte[] commandMessage)
		{
			byte[] status = carouselControl.GetStatus(commandMessage[2]);
			// GetStatus returns null for a byte count it rejects, and the host then gets
			// IllegalValue.
			if (status == null)
				Connector.SendCommandReply(ErrorCode.IllegalValue);
			else
				Connector.SendCommandReply(ErrorCode.Success, new object[] { status });
		}

		/// <summary>
		/// Control: argument the control byte (exceptions enabled, exception on every notch).
		/// </summary>
		public void DCHControl(byte[] commandMessage)
		{
			// Any byte is accepted and cast straight to the flags type, with no check of its
			// value.
			carouselControl.ControlByte = (CarouselControl.CarouselControlByte)commandMessage[2];
			Connector.SendCommandReply(ErrorCode.Success);
		}

		public void DCHUnlockDevice(byte[] commandMessage)
		{
			// Only a closed drawer can be unlocked; for a popped drawer nothing changes, but the
			// reply is still Success.
			if (carouselControl.Open == OpenType.None)
				SetOpen(OpenType.Unlock);
			Connector.SendCommandReply(ErrorCode.Success);
		}

		public void DCHLockDevice(byte[] commandMessage)
		{
			// Only an unlocked drawer is locked again; locking a popped drawer changes nothing.
			if (carouselControl.Open == OpenType.Unlock)
				SetOpen(OpenType.None);
			Connector.SendCommandReply(ErrorCode.Success);
		}

		#endregion

		#region Helper Routines

		/// <summary>
		/// Sets the drawer state; only an unlocked carousel can be turned by hand.
		/// </summary>
		private void SetOpen(OpenType open)
		{
			carouselControl.Open = open;
			// Pop also counts as locked here, so the control is unlocked only in the Unlock state.
			carouselControl.Locked = open != OpenType.Unlock;
			buttonOpenClosed.Text = open == OpenType.Pop ? "Open" : open == OpenType.Unlock ? "Unlocked" : "Closed";
			buttonOpenClosed.ForeColor = open == OpenType.None ? Color.Red : Color.Green;
			// The button is disabled when the drawer is closed, so by hand it can only close a
			// popped drawer or pop an unlocked one; a closed drawer opens only through the host.
			buttonOpenClosed.Enabled = open != OpenType.None;
			OnStatusChange();
		}

		private void OpenDrawer()
		{
			SetOpen(OpenType.Pop);
			// Four status bytes go with the exception, the same count the AtTarget handler sends.
			Connector.SendException(DeviceID, ExceptionType.DeviceOpened, carouselControl.GetStatus(4));
		}

		private void CloseDrawer()
		{
			SetOpen(OpenType.None);
			Connector.SendException(DeviceID, ExceptionType.DeviceClosed, carouselControl.GetStatus(4));
		}

		/// <summary>
		/// Sends a carousel exception with the status, if the control byte enables exceptions.
		/// </summary>
		private void SendCarouselException(ExceptionType type, byte[] status)
		{
			// The ExceptionsEnabled bit is read from the first byte of the status passed in, so
			// the check follows that status, not the stored control byte.
			if (((CarouselControl.CarouselStatus0)status[0] & CarouselControl.CarouselStatus0.ExceptionsEnabled) != 0)
				Connector.SendException(DeviceID, type, status);
		}

		#endregion

		#region Event Handlers

		private void carouselControl_Notch(object sender, CarouselEventArgs args)
		{
			CarouselControl.CarouselStatus0 status0 = (CarouselControl.CarouselStatus0)args.status[0];
			// Home comes first: at the home sensor CarouselHome is sent even when every-notch
			// exceptions are off, and no CarouselNotch goes out for that notch. Both are still
			// subject to the ExceptionsEnabled check.
			if ((status0 & CarouselControl.CarouselStatus0.HomeSensor) != 0)
				SendCarouselException(ExceptionType.CarouselHome, args.status);
			else if ((status0 & CarouselControl.CarouselStatus0.ExceptionOnEveryNotch) != 0)
				SendCarouselException(ExceptionType.CarouselNotch, args.status);
		}

		private void carouselControl_AtTarget(object sender, CarouselEventArgs args)
		{
			// The drawer state carried by the event is applied only on arrival, and SetOpen's
			// status change runs before CarouselDone is sent.
			SetOpen(args.drawerControl);
			SendCarouselException(ExceptionType.CarouselDone, carouselControl.GetStatus(4));
		}

		private void buttonOpenClosed_Click(object sender, EventArgs e)
		{
			if (carouselControl.Open == OpenType.Pop)
				CloseDrawer();
			else
				OpenDrawer();
		}

		private void comboBoxPockets_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The index is -1 when the Pockets setter is given a count outside the table.
			if (comboBoxPockets.SelectedIndex != -1)
				carouselControl.Pockets = pocketCounts[comboBoxPockets.SelectedIndex];
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelPockets = new System.Windows.Forms.Label();
			this.comboBoxPockets = new System.Windows.Forms.ComboBox();
			this.buttonOpenClosed = new System.Windows.Forms.Button();
			this.carouselControl = new TordaNia.CarouselControl();
			this.SuspendLayout();
			// 
			// labelPockets
			// 
			this.labelPockets.Location = new System.Drawing.Point(8, 80);
			this.labelPockets.Name = "labelPockets";
			this.labelPockets.Size = new System.Drawing.Size(64, 24);
			this.labelPockets.TabIndex = 5;
			this.labelPockets.Text = "Pockets:";
			this.labelPockets.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// comboBoxPockets
			// 
			this.comboBoxPockets.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxPockets.Items.AddRange(new object[] {
			"2",
			"4",
			"8",
			"12"});
			this.comboBoxPockets.Location = new System.Drawing.Point(72, 80);
			this.comboBoxPockets.Name = "comboBoxPockets";
			this.comboBoxPockets.Size = new System.Drawing.Size(64, 24);
			this.comboBoxPockets.TabIndex = 6;
			this.comboBoxPockets.SelectedIndexChanged += new System.EventHandler(this.comboBoxPockets_SelectedIndexChanged);
			// 
			// buttonOpenClosed
			// 
			this.buttonOpenClosed.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.buttonOpenClosed.Enabled = false;
			this.buttonOpenClosed.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonOpenClosed.ForeColor = System.Drawing.Color.Red;
			this.buttonOpenClosed.Location = new System.Drawing.Point(160, 80);
			this.buttonOpenClosed.Name = "buttonOpenClosed";
			this.buttonOpenClosed.Size = new System.Drawing.Size(88, 24);
			this.buttonOpenClosed.TabIndex = 7;
			this.buttonOpenClosed.Text = "Closed";
			this.buttonOpenClosed.UseVisualStyleBackColor = false;
			this.buttonOpenClosed.Click += new System.EventHandler(this.buttonOpenClosed_Click);
			// 
			// carouselControl
			// 
			this.carouselControl.Location = new System.Drawing.Point(8, 120);
			this.carouselControl.Name = "carouselControl";
			this.carouselControl.Size = new System.Drawing.Size(240, 240);
			this.carouselControl.TabIndex = 8;
			// 
			// CarouselDevice
			// 
			this.Controls.Add(this.carouselControl);
			this.Controls.Add(this.buttonOpenClosed);
			this.Controls.Add(this.comboBoxPockets);
			this.Controls.Add(this.labelPockets);
			this.Name = "CarouselDevice";
			this.Controls.SetChildIndex(this.labelPockets, 0);
			this.Controls.SetChildIndex(this.comboBoxPockets, 0);
			this.Controls.SetChildIndex(this.buttonOpenClosed, 0);
			this.Controls.SetChildIndex(this.carouselControl, 0);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
