/*
 * Lets the user edit the serial numbers of a module controller, a drawer controller and the row
 * boards of a CubieIISerialNumbers object. The constructor loads the values into hexadecimal
 * spinners and hides the fourth and fifth row-board controls when there are three rows or fewer.
 * It wires every Next and Random button to one shared handler each, through two button-to-spinner
 * dictionaries. Save collects the values and checks the changed ones against SerialNumberManager
 * and against each other. If it finds a duplicate, it asks the user to confirm before writing the
 * values into the caller's object.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;

namespace TordaNia
{
	public partial class EditCubieIISerialNumbers : Form
	{
		private readonly CubieIISerialNumbers _serialNumbers;
		private Dictionary<Button, NumericUpDown> NextAvailableButtonToNUDDictionary;
		private Dictionary<Button, NumericUpDown> RandomButtonToNUDDictionary;
		/// <summary>
		/// Taken from the RowBoards length; it limits which row spinners are read, checked and
		/// written back.
		/// </summary>
		private readonly byte NumRows;

		/// <summary>
		/// Chaining to the parameterless constructor runs InitializeComponent first, so the
		/// controls exist before values are assigned.
		/// </summary>
		public EditCubieIISerialNumbers( CubieIISerialNumbers serialNumbers ) : this()
		{
			NumRows = (byte) serialNumbers.RowBoards.Length;
			//back vars
			_serialNumbers = serialNumbers;
			//set values
			numericUpDownMCSerialNumber.Value = serialNumbers.ModuleController;
			// A Value outside the spinner's range throws. The range is 1 to 0xFFFFFFFFFF (2^40-1)
			// for these spinners and 1 to 0xFFFFFFFF for the module controller.
			numericUpDownDCSerialNumber.Value = (ulong) serialNumbers.DrawerController;
			numericUpDownRB1.Value = (ulong) serialNumbers.RowBoards[0];
			numericUpDownRB2.Value = (ulong) serialNumbers.RowBoards[1];
			numericUpDownRB3.Value = (ulong) serialNumbers.RowBoards[2];
			if ( NumRows > 3 )
			{
				//set values
				numericUpDownRB4.Value = (ulong) serialNumbers.RowBoards[3];
				numericUpDownRB5.Value = (ulong) serialNumbers.RowBoards[4];
			}
			else
			{
				//disable controls
				labelRB4.Visible = labelRB4.Enabled = false;
				// Hidden and disabled. Save never reads these spinners when NumRows is 3 or less.
				labelRB5.Visible = labelRB5.Enabled = false;
				numericUpDownRB4.Visible = numericUpDownRB4.Enabled = false;
				numericUpDownRB5.Visible = numericUpDownRB5.Enabled = false;
				buttonNextRB4.Visible = buttonNextRB4.Enabled = false;
				buttonNextRB5.Visible = buttonNextRB5.Enabled = false;
				buttonRandomRB4.Visible = buttonRandomRB4.Enabled = false;
				buttonRandomRB5.Visible = buttonRandomRB5.Enabled = false;
			}

			//set up button dictionaries
			NextAvailableButtonToNUDDictionary = new Dictionary<Button, NumericUpDown>
			{
				{ buttonNextMC, numericUpDownMCSerialNumber },
				{ buttonNextDC, numericUpDownDCSerialNumber },
				{ buttonNextRB1, numericUpDownRB1 },
				{ buttonNextRB2, numericUpDownRB2 },
				{ buttonNextRB3, numericUpDownRB3 },
				{ buttonNextRB4, numericUpDownRB4 },
				{ buttonNextRB5, numericUpDownRB5 },
			};
			// Each shared handler looks up the clicked button here to find the spinner it should
			// fill.
			RandomButtonToNUDDictionary = new Dictionary<Button, NumericUpDown>
			{
				{ buttonRandomMC, numericUpDownMCSerialNumber },
				{ buttonRandomDC, numericUpDownDCSerialNumber },
				{ buttonRandomRB1, numericUpDownRB1 },
				{ buttonRandomRB2, numericUpDownRB2 },
				{ buttonRandomRB3, numericUpDownRB3 },
				{ buttonRandomRB4, numericUpDownRB4 },
				{ buttonRandomRB5, numericUpDownRB5 },
			};

			//handle next available and random buttons
			buttonNextMC.Click += buttonNextClickHandler;
			buttonNextDC.Click += buttonNextClickHandler;
			buttonNextRB1.Click += buttonNextClickHandler;
			buttonNextRB2.Click += buttonNextClickHandler;
			buttonNextRB3.Click += buttonNextClickHandler;
			buttonNextRB4.Click += buttonNextClickHandler;
			buttonNextRB5.Click += buttonNextClickHandler;

			buttonRandomMC.Click += buttonRandomClickHandler;
			buttonRandomDC.Click += buttonRandomClickHandler;
			buttonRandomRB1.Click += buttonRandomClickHandler;
			buttonRandomRB2.Click += buttonRandomClickHandler;
			buttonRandomRB3.Click += buttonRandomClickHandler;
			buttonRandomRB4.Click += buttonRandomClickHandler;
			buttonRandomRB5.Click += buttonRandomClickHandler;
		}

		private void buttonNextClickHandler( object sender, EventArgs args )
		{
			if ( NextAvailableButtonToNUDDictionary.ContainsKey( (Button) sender ) )
			{
				var currNUD = NextAvailableButtonToNUDDictionary[ (Button) sender ];
				// Searches from 1 up to the spinner's own Maximum, so the result fits the field it
				// goes into.
				currNUD.Value = (ulong) SerialNumberManager.GetNextAvailableSerialNumber( (UInt40) 1UL, (UInt40) Decimal.ToUInt64( currNUD.Maximum ), false );
			}
		}

		private void buttonRandomClickHandler( object sender, EventArgs args )
		{
			if ( RandomButtonToNUDDictionary.ContainsKey( (Button) sender ) )
			{
				var rand = new Random();
				var currNUD = RandomButtonToNUDDictionary[ (Button) sender ];
				UInt40 serialNumber;
				// Draws 5 random bytes as a 40-bit number and retries while it exceeds the spinner
				// Maximum or is already allocated. For the module controller only 1 draw in 256 is
				// below 2^32, so about 256 tries are expected.
				do
				{
					byte[] arr = new byte[ 5 ];
					rand.NextBytes( arr );
					serialNumber = UInt40.FromByteArray( arr, 0 );
				} while ( (ulong) serialNumber > currNUD.Maximum || SerialNumberManager.SerialNumberIsAllocated( serialNumber ) );

				currNUD.Value = (ulong) serialNumber;
			}
		}

		public EditCubieIISerialNumbers()
		{
			InitializeComponent();
		}

		private void buttonSave_Click( object sender, EventArgs e )
		{
			// ToUInt32 cannot overflow here because this spinner's Maximum is 0xFFFFFFFF.
			uint mcSerialNumber = Decimal.ToUInt32( numericUpDownMCSerialNumber.Value );
			ulong drawerControllerSerialNumber = Decimal.ToUInt64( numericUpDownDCSerialNumber.Value );
			// Always 5 entries. When there are 3 rows, entries 3 and 4 stay default and are never
			// written back.
			var rowBoardSerialNumbers = new UInt40[ 5 ];
			rowBoardSerialNumbers[ 0 ] = Decimal.ToUInt64( numericUpDownRB1.Value );
			rowBoardSerialNumbers[ 1 ] = Decimal.ToUInt64( numericUpDownRB2.Value );
			rowBoardSerialNumbers[ 2 ] = Decimal.ToUInt64( numericUpDownRB3.Value );
			if ( NumRows > 3 )
			{
				rowBoardSerialNumbers[ 3 ] = Decimal.ToUInt64( numericUpDownRB4.Value );
				rowBoardSerialNumbers[ 4 ] = Decimal.ToUInt64( numericUpDownRB5.Value );
			}

			//check for duplicate SNs
			bool duplicateSerialNumbersFound = false;
			// Only changed numbers are checked, so keeping a device's existing number does not
			// count as a duplicate. && binds tighter than ||.
			if (mcSerialNumber != _serialNumbers.ModuleController && SerialNumberManager.SerialNumberIsAllocated( mcSerialNumber ) ||
				drawerControllerSerialNumber != (ulong) _serialNumbers.DrawerController && SerialNumberManager.SerialNumberIsAllocated( drawerControllerSerialNumber ))
			{
				duplicateSerialNumbersFound = true;
			}
			else
			{
				for ( int i = 0; i < NumRows; i++ )
				{
					// A changed board is flagged if its number is allocated, equals the drawer
					// controller, or appears earlier in the list. For example, with boards 0x10,
					// 0x20, 0x10, FindIndex returns 0 at i=2, which is not equal to 2.
					if ( (ulong) rowBoardSerialNumbers[ i ] != (ulong) _serialNumbers.RowBoards[ i ] && ( SerialNumberManager.SerialNumberIsAllocated( rowBoardSerialNumbers[ i ] ) ||
						(ulong) rowBoardSerialNumbers[ i ] == drawerControllerSerialNumber || Array.FindIndex( rowBoardSerialNumbers, 0, NumRows, s => (ulong) s == (ulong) rowBoardSerialNumbers[ i ] ) != i ) )
					{
						duplicateSerialNumbersFound = true;
						break;
					}
				}
			}

			// Starts as No, so the confirmation result only matters when a duplicate was found.
			var mbResult = DialogResult.No;
			if ( duplicateSerialNumbersFound )
			{
				mbResult = MessageBox.Show( "At least one of the changed serial numbers is a duplicate of another device in this DeviceSet, Do you want to Save anyway?",
					"Duplicate S/N Detected", MessageBoxButtons.YesNo, MessageBoxIcon.Warning );
			}

			//stop from letting users use an existing ssn
			if ( !duplicateSerialNumbersFound || mbResult == DialogResult.Yes )
			{
				// Writes straight into the object passed to the constructor; Cancel leaves it
				// untouched.
				_serialNumbers.ModuleController = mcSerialNumber;
				_serialNumbers.DrawerController = drawerControllerSerialNumber;
				for ( int i = 0; i < NumRows; i++ )
				{
					_serialNumbers.RowBoards[ i ] = rowBoardSerialNumbers[ i ];
				}
				// Setting DialogResult closes the modal dialog with OK. Declining the duplicate
				// prompt keeps the dialog open.
				DialogResult = DialogResult.OK;
			}
		}
	}
}
