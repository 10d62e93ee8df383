using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace TordaNia
{
	/// <summary>
	/// A control representing all of the drawers of a mini-pyxis (i.e. pyxis, syxmate, profiler, etc).
	/// </summary>
	public class MiniDrawerControl : System.Windows.Forms.UserControl
	{
		//these are the limits of the hardware used to store and detect deck configurations
		public const int MAX_TRAYS = 18;
		private byte[] configuration = { 0x1c, 0x1c, 0x1c, 0x1c, 0x1c, 0x1c, 0x1c, 0x1c, 
										   0x1c, 0x1c, 0x1c, 0x1c, 0x1c, 0x1c, 0x1c, 0x1c, 0x1c, 0x1c };

		private int trayCount = MAX_TRAYS;
		private int rightClickTrayIndex = -1;

		private MiniTrayButton currentTray = null;
		private MiniTrayButton[] trays = new MiniTrayButton[MAX_TRAYS];

		private ContextMenu contextMenu;
	
		private delegate void ConfigureTrayDelegate( int trayIndex, TrayConfigValue tcv, int physicalPosition );
		private System.ComponentModel.Container components = null;

		public MiniDrawerControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			for ( int i = 0; i < MAX_TRAYS; i++ )
			{
				MiniTrayButton mtb = new MiniTrayButton( i );
				mtb.MouseUp += new MouseEventHandler( tray_MouseUp );
				trays[i] = mtb;
			}

			Cursor = Cursors.Hand;

			Controls.AddRange( trays );
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			
			base.Dispose( disposing );
		}

		/// <summary>
		/// If a drawer is open and the current target isn't reached,
		/// move it to the last specified target.
		/// </summary>
		public void OpenToTarget()
		{
			if ( currentTray != null )
			{
				currentTray.OpenToTarget();
			}
		}

		/// <summary>
		/// Configure the trays according to the specified configuration.  If the configuration is invalid, the
		/// current configuration will be preserved and this function will return false.
		/// </summary>
		/// <param name="configuration">Each byte represents a single tray, with each nibble being the width and pocket
		/// count respectively.</param>
		/// <returns>False if the configuration is invalid.</returns>
		public bool ConfigureTrays( byte[] configuration )
		{
			bool valid = false;

			// have to validate the configuration or we can't save it
			if ( ValidateConfiguration( configuration, null ) )
			{
				this.configuration = configuration;
				trayCount = 0;
				valid = ValidateConfiguration( configuration, new ConfigureTrayDelegate( ConfigureTray ) );
			}
			
			return valid;
		}

		/// <summary>
		/// Returns true if there is currently a tray out, ignoring exceptTray.
		/// </summary>
		/// <param name="exceptTray">The tray to fall through condition for.</param>
		/// <returns>True if there are other trays out.</returns>
		public bool AnyTrayOpen( MiniTrayButton exceptTray )
		{
			int i;
			for ( i = 0; i < trayCount; i++ )
			{
				if ( ( exceptTray == null || exceptTray != trays[i] ) && trays[i].IsOpen )
				{
					break;
				}
			}
			return i != trayCount;
		}

		/// <summary>
		/// Returns true if there is currently a tray partially pushed in.
		/// </summary>
		/// <returns>True if a tray is partially pushed in.</returns>
		public bool AnyTrayPushedIn()
		{
			int i;
			for ( i = 0; i < trayCount; i++ )
			{
				if ( trays[i].IsPushedIn )
				{
					break;
				}
			}
			return i != trayCount;
		}

		/// <summary>
		/// Close all the drawers if they're open.
		/// </summary>
		public void CloseAllTrays()
		{
			for ( int i = 0; i < trayCount; i++ )
			{
				trays[i].Close();
			}
		}

		/// <summary>
		/// Move the specified tray to the specified pocket (1 based). If there are
		/// multiple positions, it will move to the first position and stop.
		/// </summary>
		/// <param name="tray">Tray number (from 1 to the number of trays configured).</param>
		/// <param name="pocket">The absolute pocket number from 1 to the last pocket on the last tray.</param>
		/// <param name="toTarget">False to goto the current target, true to goto a new target.</param>
		/// <returns>Success if the command was accepted, otherwise the reason it was refused.</returns>
		public ErrorCode GotoPocket( int tray, int pocket, bool toTarget )
		{
			ErrorCode ec = ErrorCode.Success;
			if ( currentTray != null && currentTray.GPCommandExecuting && tray != currentTray.TrayNumber
				|| AnyTrayOpen( currentTray ) )
			{
				ec = ErrorCode.DrawerOpen;
			}
			else if ( tray < 1 || tray > trayCount || pocket < 1 || pocket > this.trays[tray-1].Pockets )
			{
				ec = ErrorCode.IllegalValue;
			}
			else
			{
				currentTray = trays[tray-1];
				if ( InvokeRequired )
				{
					Invoke( new voidIntBoolDelegate( currentTray.GotoPocket ), 
						new object[] { pocket, toTarget } );
				}
				else
				{
					currentTray.GotoPocket( pocket, toTarget );
				}
			}
			return ec;
		}

		/// <summary>
		/// If no tray is open, forces open the tray the right mouse was last clicked on.
		/// </summary>
		public void ForceOpen()
		{
			if ( currentTray == null || !currentTray.IsOpen )
			{
				if ( rightClickTrayIndex != -1 )
				{
					currentTray = trays[ rightClickTrayIndex ];
					currentTray.ForceOpen();
				}
			}
		}

        public void  SetGPErrors( GPErrorTypes types )
        {
            if ( currentTray != null )
            {
                currentTray.SetGPErrors( types );
            }
        }

        public byte[] GetActiveStatus( bool getTrays )
        {
            byte [] arr = new byte[ 6 + ( getTrays ? MAX_TRAYS : 0 ) ];

            arr[0] = (byte)ActiveStatusZero;
            arr[1] = 0;
            arr[2] = (byte)CurrentTrayNumber;
            arr[3] = (byte)CurrentPhysicalPocket;

            int pos = 4;

            if ( getTrays )
            {
                for ( int i = 0; i < trayCount; i++ )
                {
                    arr[pos+i] = (byte)trays[i].ScanStatus;
                }
                pos += MAX_TRAYS;
            }

            arr[pos] = (byte)CurrentPocket;
            arr[pos+1] = (byte)TargetPocket;

            return arr;
        }

		[Browsable( false )]
		public IMiniDrawerControlListener Listener
		{
			set
			{
				for ( int i = 0; i < trayCount; i++ )
				{
					trays[i].Listener = value;
				}
			}
		}

		/// <summary>
		/// The byte for the first byte of the active status.
		/// </summary>
		[Browsable( false )]
		public ActiveStatus0 ActiveStatusZero
		{
			get
			{
				ActiveStatus0 as0 = ActiveStatus0.None;
				if ( currentTray != null )
				{
					as0 |= currentTray.GPCommandExecuting ? ActiveStatus0.GPCommandExecuting : ActiveStatus0.None;
					as0 |= currentTray.IsSolenoidOn ? ActiveStatus0.SolenoidOn : ActiveStatus0.None;
					as0 |= ( currentTray.GPErrors & GPErrorTypes.SolenoidError ) != 0 ? ActiveStatus0.SolenoidError : ActiveStatus0.None;
					as0 |= ( currentTray.GPErrors & GPErrorTypes.TimeoutError ) != 0 ? ActiveStatus0.TimeoutError : ActiveStatus0.None;
					as0 |= ( currentTray.GPErrors & GPErrorTypes.SpeedError ) != 0 ? ActiveStatus0.SpeedError : ActiveStatus0.None;
					as0 |= currentTray.TargetReached ? ActiveStatus0.AtTarget : ActiveStatus0.None;
					as0 |= currentTray.IsOpen ? ActiveStatus0.None : ActiveStatus0.TrayClosed;
					as0 |= currentTray.IsPushedIn ? ActiveStatus0.TrayPressed : ActiveStatus0.None;
				}

				return as0;
			}
		}

		[Browsable( false )]
		public ContextMenu ContextMenu
		{
			get
			{
				return contextMenu;
			}
			set
			{
				contextMenu = value;
				MenuItem mi = new MenuItem( "Set Pocket Count", new EventHandler( SetPocketCount_Click ) );
				contextMenu.MenuItems.Add( mi );
			}
		}

		/// <summary>
		/// Get the index of the tray the mouse was clicked over.
		/// </summary>
		[Browsable( false )]
		public int RightClickTrayIndex
		{
			get
			{
				return rightClickTrayIndex;
			}
			set
			{
				rightClickTrayIndex = value;
			}
		}

		/// <summary>
		/// Get or set the deck configuration.  An invalid configuration is ignored and the current one kept.
		/// </summary>
		[Browsable( false )]
		public byte[] Configuration
		{
			get
			{
				return GetConfiguration();
			}
			set
			{
				ConfigureTrays( value );
			}
		}

		/// <summary>
		/// The number of trays currently configured 
		/// </summary>
		[Browsable( false )]
		public int TrayCount
		{
			get
			{
				return trayCount;
			}
		}

		/// <summary>
		/// Return true if there is a gp command executing.
		/// </summary>
		[Browsable( false )]
		public bool GPCommandExecuting
		{
			get
			{
				return currentTray != null && currentTray.GPCommandExecuting;
			}
		}

		/// <summary>
		/// Whether or not the last target was reached.
		/// </summary>
		[Browsable( false )]
		public bool LastTargetReached
		{
			get
			{
				return currentTray != null && currentTray.TargetReached;
			}
		}

		/// <summary>
		/// The index of the current tray in the mini-drawer. Zero based.
		/// </summary>
		[Browsable( false )]
		public int CurrentTrayIndex
		{
			get
			{
				return currentTray == null ? -1 : currentTray.TrayIndex;
			}
		}

		/// <summary>
		/// The number of the current tray in the mini-drawer. 1 based, >=1. 0 if no tray.
		/// </summary>
		[Browsable( false )]
		public int CurrentTrayNumber
		{
			get
			{
				return currentTray == null ? 0 : currentTray.TrayNumber;
			}
		}

		/// <summary>
		/// The physical pocket number of the tray, i.e. if the tray is upside down, there will be mismatch
		/// with what the user expects to see.  Use of this property is discouraged in preference to the
		/// other pocket properties.
		/// </summary>
		[Browsable( false )]
		public int CurrentPhysicalPocket
		{
			get
			{
				return currentTray == null ? 0 : currentTray.CurrentPhysicalPocket;
			}
		}

		/// <summary>
		/// The current (user) pocket number.  For multiple tray configurations, the pocket number is absolute
		/// not relative.  Note, this value is not esp friendly.
		/// </summary>
		[Browsable( false )]
		public int CurrentPocket
		{
			get
			{
				return currentTray == null ? 0 : currentTray.CurrentPocket;
			}
		}

		/// <summary>
		/// The current target position.  Note, this value is not esp friendly.
		/// </summary>
		[Browsable( false )]
		public int TargetPocket
		{
			get
			{
				return currentTray == null ? 0 : currentTray.TargetPocket;
			}
		}

		/// <summary>
		/// Returns the configuration of all the trays.  One byte for each tray, high nibble is the width,
		/// low nibble is the pocket count.
		/// </summary>
		/// <returns>The configuration bytes.</returns>
		private byte[] GetConfiguration()
		{
			byte[] config = new byte[ MAX_TRAYS ];
			for ( int i = 0; i < MAX_TRAYS; i++ )
			{
				config[i] = trays[i].ConfigValue.Value;
			}
			return config;
		}

		/// <summary>
		/// Specifies the configuration for a single tray and sets that tray to the correct state.
		/// </summary>
		/// <param name="trayIndex">The tray to configure.</param>
		/// <param name="tcv">The configuration to use.</param>
		/// <param name="physicalPosition">The location within the deck to use, zero based.</param>
		private void ConfigureTray( int trayIndex, TrayConfigValue tcv, int physicalPosition )
		{
			MiniTrayButton mtb = trays[trayIndex];

			// count trays
			if ( tcv.width != 0 )
			{
				trayCount++;
			}

			// configure properties
			mtb.TrayWidth = tcv.width;
			mtb.Pockets = tcv.pockets;
			mtb.PhysicalPosition = physicalPosition;
		}

		/// <summary>
		/// Validates the configuration of the deck, and uses a delegate to perform a function for each tray.
		/// </summary>
		/// <param name="configuration">Each byte represents a single tray, with each nibble being the width and pocket
		/// count respectively.</param>
		/// <param name="ctd">Can be null, otherwise the next parameter is a tray index (0 based) and the next parameter is
		/// the horizontal position of the drawer (again 0 based).</param>
		/// <returns>True if the configuration is valid.</returns>
		private bool ValidateConfiguration( byte[] configuration, ConfigureTrayDelegate ctd )
		{
			bool valid = true;
			// keep track of the physical position of each tray so we can arrange the drawers
			int physicalPosition = 0;
			// physical positions run 0 to 17 in rows of 6, check before configuration
			for ( int i = 0; i < MAX_TRAYS; i++ )
			{
				TrayConfigValue tcv = new TrayConfigValue( configuration[i] );

				if ( ( physicalPosition >= MAX_TRAYS && configuration[i] != 0 )
					|| ( physicalPosition < MAX_TRAYS && tcv.width != 1 && tcv.width != 3 )
					|| ( physicalPosition % 6 ) + tcv.width > 6 )
				{
					valid = false;
					break;
				}

				if ( ctd != null )
				{
					ctd( i, tcv, physicalPosition );
				}

				physicalPosition += tcv.width;
			}
			
			return valid;
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Name = "MiniDrawerControl";
			this.Size = new System.Drawing.Size(240, 72);
		}

		private void SetPocketCount_Click( object sender, EventArgs e )
		{
			if ( rightClickTrayIndex != -1 )
			{
				trays[rightClickTrayIndex].ShowNudPocketCount();
			}
		}

		// called by any tray
		private void tray_MouseUp( object sender, MouseEventArgs e )
		{
			if ( e.Button == MouseButtons.Right && contextMenu != null )
			{
				rightClickTrayIndex = ((MiniTrayButton)sender).TrayIndex;
				contextMenu.Show( (Control)sender, new Point( e.X, e.Y ) );
			}
		}
	}

	/// <summary>
	/// Struct wrapping one byte value for exposing and storing tray configuration.
	/// </summary>
	public struct TrayConfigValue
	{
		public int width;
		public int pockets;

		public TrayConfigValue( byte value )
		{
			width = ( value & 0xf0 ) >> 4;
			pockets = value & 0x0f;
		}

		public TrayConfigValue( int width, int pockets )
		{
			this.width = width;
			this.pockets = pockets;
		}

		public byte Value
		{
			get
			{
				return (byte)( ( width << 4 ) | pockets );
			}
		}
	}
}
