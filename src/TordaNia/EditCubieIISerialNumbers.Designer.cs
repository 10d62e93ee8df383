namespace TordaNia
{
	partial class EditCubieIISerialNumbers
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonSave = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.labelRB4 = new System.Windows.Forms.Label();
			this.labelRB5 = new System.Windows.Forms.Label();
			this.buttonRandomMC = new System.Windows.Forms.Button();
			this.buttonNextMC = new System.Windows.Forms.Button();
			this.buttonNextDC = new System.Windows.Forms.Button();
			this.buttonRandomDC = new System.Windows.Forms.Button();
			this.buttonNextRB1 = new System.Windows.Forms.Button();
			this.buttonRandomRB1 = new System.Windows.Forms.Button();
			this.buttonNextRB2 = new System.Windows.Forms.Button();
			this.buttonRandomRB2 = new System.Windows.Forms.Button();
			this.buttonNextRB3 = new System.Windows.Forms.Button();
			this.buttonRandomRB3 = new System.Windows.Forms.Button();
			this.buttonNextRB4 = new System.Windows.Forms.Button();
			this.buttonRandomRB4 = new System.Windows.Forms.Button();
			this.buttonNextRB5 = new System.Windows.Forms.Button();
			this.buttonRandomRB5 = new System.Windows.Forms.Button();
			this.numericUpDownRB5 = new HexFixNumericUpDown();
			this.numericUpDownRB4 = new HexFixNumericUpDown();
			this.numericUpDownRB3 = new HexFixNumericUpDown();
			this.numericUpDownRB2 = new HexFixNumericUpDown();
			this.numericUpDownRB1 = new HexFixNumericUpDown();
			this.numericUpDownDCSerialNumber = new HexFixNumericUpDown();
			this.numericUpDownMCSerialNumber = new HexFixNumericUpDown();
			( (System.ComponentModel.ISupportInitialize) ( this.numericUpDownRB5 ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize) ( this.numericUpDownRB4 ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize) ( this.numericUpDownRB3 ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize) ( this.numericUpDownRB2 ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize) ( this.numericUpDownRB1 ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize) ( this.numericUpDownDCSerialNumber ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize) ( this.numericUpDownMCSerialNumber ) ).BeginInit();
			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point( 144, 304 );
			this.buttonCancel.Margin = new System.Windows.Forms.Padding( 4 );
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size( 100, 28 );
			this.buttonCancel.TabIndex = 8;
			this.buttonCancel.Text = "Cancel";
			// 
			// buttonSave
			// 
			this.buttonSave.Location = new System.Drawing.Point( 16, 304 );
			this.buttonSave.Margin = new System.Windows.Forms.Padding( 4 );
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Size = new System.Drawing.Size( 100, 28 );
			this.buttonSave.TabIndex = 7;
			this.buttonSave.Text = "Save";
			this.buttonSave.Click += new System.EventHandler( this.buttonSave_Click );
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font( "Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte) ( 0 ) ) );
			this.label1.Location = new System.Drawing.Point( 16, 15 );
			this.label1.Margin = new System.Windows.Forms.Padding( 4, 0, 4, 0 );
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size( 155, 20 );
			this.label1.TabIndex = 9;
			this.label1.Text = "Module Controller:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font( "Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte) ( 0 ) ) );
			this.label2.Location = new System.Drawing.Point( 16, 54 );
			this.label2.Margin = new System.Windows.Forms.Padding( 4, 0, 4, 0 );
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size( 155, 20 );
			this.label2.TabIndex = 11;
			this.label2.Text = "Drawer Controller:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font( "Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte) ( 0 ) ) );
			this.label3.Location = new System.Drawing.Point( 16, 94 );
			this.label3.Margin = new System.Windows.Forms.Padding( 4, 0, 4, 0 );
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size( 155, 20 );
			this.label3.TabIndex = 13;
			this.label3.Text = "Row Board 1:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label4
			// 
			this.label4.Font = new System.Drawing.Font( "Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte) ( 0 ) ) );
			this.label4.Location = new System.Drawing.Point( 16, 133 );
			this.label4.Margin = new System.Windows.Forms.Padding( 4, 0, 4, 0 );
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size( 155, 20 );
			this.label4.TabIndex = 15;
			this.label4.Text = "Row Board 2:";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label5
			// 
			this.label5.Font = new System.Drawing.Font( "Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte) ( 0 ) ) );
			this.label5.Location = new System.Drawing.Point( 16, 172 );
			this.label5.Margin = new System.Windows.Forms.Padding( 4, 0, 4, 0 );
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size( 155, 20 );
			this.label5.TabIndex = 17;
			this.label5.Text = "Row Board 3:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelRB4
			// 
			this.labelRB4.Font = new System.Drawing.Font( "Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte) ( 0 ) ) );
			this.labelRB4.Location = new System.Drawing.Point( 16, 212 );
			this.labelRB4.Margin = new System.Windows.Forms.Padding( 4, 0, 4, 0 );
			this.labelRB4.Name = "labelRB4";
			this.labelRB4.Size = new System.Drawing.Size( 155, 20 );
			this.labelRB4.TabIndex = 19;
			this.labelRB4.Text = "Row Board 4:";
			this.labelRB4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelRB5
			// 
			this.labelRB5.Font = new System.Drawing.Font( "Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte) ( 0 ) ) );
			this.labelRB5.Location = new System.Drawing.Point( 16, 251 );
			this.labelRB5.Margin = new System.Windows.Forms.Padding( 4, 0, 4, 0 );
			this.labelRB5.Name = "labelRB5";
			this.labelRB5.Size = new System.Drawing.Size( 155, 20 );
			this.labelRB5.TabIndex = 21;
			this.labelRB5.Text = "Row Board 5:";
			this.labelRB5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// buttonRandomMC
			// 
			this.buttonRandomMC.Location = new System.Drawing.Point( 339, 15 );
			this.buttonRandomMC.Margin = new System.Windows.Forms.Padding( 4 );
			this.buttonRandomMC.Name = "buttonRandomMC";
			this.buttonRandomMC.Size = new System.Drawing.Size( 144, 28 );
			this.buttonRandomMC.TabIndex = 23;
			this.buttonRandomMC.Text = "Random Device ID";
			this.buttonRandomMC.UseVisualStyleBackColor = true;
			// 
			// buttonNextMC
			// 
			this.buttonNextMC.Location = new System.Drawing.Point( 491, 15 );
			this.buttonNextMC.Margin = new System.Windows.Forms.Padding( 4 );
			this.buttonNextMC.Name = "buttonNextMC";
			this.buttonNextMC.Size = new System.Drawing.Size( 144, 28 );
			this.buttonNextMC.TabIndex = 24;
			this.buttonNextMC.Text = "Next Available";
			this.buttonNextMC.UseVisualStyleBackColor = true;
			this.buttonNextMC.Visible = false;
			// 
			// buttonNextDC
			// 
			this.buttonNextDC.Location = new System.Drawing.Point( 491, 54 );
			this.buttonNextDC.Margin = new System.Windows.Forms.Padding( 4 );
			this.buttonNextDC.Name = "buttonNextDC";
			this.buttonNextDC.Size = new System.Drawing.Size( 144, 28 );
			this.buttonNextDC.TabIndex = 26;
			this.buttonNextDC.Text = "Next Available";
			this.buttonNextDC.UseVisualStyleBackColor = true;
			this.buttonNextDC.Visible = false;
			// 
			// buttonRandomDC
			// 
			this.buttonRandomDC.Location = new System.Drawing.Point( 339, 54 );
			this.buttonRandomDC.Margin = new System.Windows.Forms.Padding( 4 );
			this.buttonRandomDC.Name = "buttonRandomDC";
			this.buttonRandomDC.Size = new System.Drawing.Size( 144, 28 );
			this.buttonRandomDC.TabIndex = 25;
			this.buttonRandomDC.Text = "Random Device ID";
			this.buttonRandomDC.UseVisualStyleBackColor = true;
			// 
			// buttonNextRB1
			// 
			this.buttonNextRB1.Location = new System.Drawing.Point( 491, 94 );
			this.buttonNextRB1.Margin = new System.Windows.Forms.Padding( 4 );
			this.buttonNextRB1.Name = "buttonNextRB1";
			this.buttonNextRB1.Size = new System.Drawing.Size( 144, 28 );
			this.buttonNextRB1.TabIndex = 28;
			this.buttonNextRB1.Text = "Next Available";
			this.buttonNextRB1.UseVisualStyleBackColor = true;
			this.buttonNextRB1.Visible = false;
			// 
			// buttonRandomRB1
			// 
			this.buttonRandomRB1.Location = new System.Drawing.Point( 339, 94 );
			this.buttonRandomRB1.Margin = new System.Windows.Forms.Padding( 4 );
			this.buttonRandomRB1.Name = "buttonRandomRB1";
			this.buttonRandomRB1.Size = new System.Drawing.Size( 144, 28 );
			this.buttonRandomRB1.TabIndex = 27;
			this.buttonRandomRB1.Text = "Random Device ID";
			this.buttonRandomRB1.UseVisualStyleBackColor = true;
			// 
			// buttonNextRB2
			// 
			this.buttonNextRB2.Location = new System.Drawing.Point( 491, 133 );
			this.buttonNextRB2.Margin = new System.Windows.Forms.Padding( 4 );
			this.buttonNextRB2.Name = "buttonNextRB2";
			this.buttonNextRB2.Size = new System.Drawing.Size( 144, 28 );
			this.buttonNextRB2.TabIndex = 30;
			this.buttonNextRB2.Text = "Next Available";
			this.buttonNextRB2.UseVisualStyleBackColor = true;
			this.buttonNextRB2.Visible = false;
			// 
			// buttonRandomRB2
			// 
			this.buttonRandomRB2.Location = new System.Drawing.Point( 339, 133 );
			this.buttonRandomRB2.Margin = new System.Windows.Forms.Padding( 4 );
			this.buttonRandomRB2.Name = "buttonRandomRB2";
			this.buttonRandomRB2.Size = new System.Drawing.Size( 144, 28 );
			this.buttonRandomRB2.TabIndex = 29;
			this.buttonRandomRB2.Text = "Random Device ID";
			this.buttonRandomRB2.UseVisualStyleBackColor = true;
			// 
			// buttonNextRB3
			// 
			this.buttonNextRB3.Location = new System.Drawing.Point( 491, 172 );
			this.buttonNextRB3.Margin = new System.Windows.Forms.Padding( 4 );
			this.buttonNextRB3.Name = "buttonNextRB3";
			this.buttonNextRB3.Size = new System.Drawing.Size( 144, 28 );
			this.buttonNextRB3.TabIndex = 32;
			this.buttonNextRB3.Text = "Next Available";
			this.buttonNextRB3.UseVisualStyleBackColor = true;
			this.buttonNextRB3.Visible = false;
			// 
			// buttonRandomRB3
			// 
			this.buttonRandomRB3.Location = new System.Drawing.Point( 339, 172 );
			this.buttonRandomRB3.Margin = new System.Windows.Forms.Padding( 4 );
			this.buttonRandomRB3.Name = "buttonRandomRB3";
			this.buttonRandomRB3.Size = new System.Drawing.Size( 144, 28 );
			this.buttonRandomRB3.TabIndex = 31;
			this.buttonRandomRB3.Text = "Random Device ID";
			this.buttonRandomRB3.UseVisualStyleBackColor = true;
			// 
			// buttonNextRB4
			// 
			this.buttonNextRB4.Location = new System.Drawing.Point( 491, 212 );
			this.buttonNextRB4.Margin = new System.Windows.Forms.Padding( 4 );
			this.buttonNextRB4.Name = "buttonNextRB4";
			this.buttonNextRB4.Size = new System.Drawing.Size( 144, 28 );
			this.buttonNextRB4.TabIndex = 34;
			this.buttonNextRB4.Text = "Next Available";
			this.buttonNextRB4.UseVisualStyleBackColor = true;
			this.buttonNextRB4.Visible = false;
			// 
			// buttonRandomRB4
			// 
			this.buttonRandomRB4.Location = new System.Drawing.Point( 339, 212 );
			this.buttonRandomRB4.Margin = new System.Windows.Forms.Padding( 4 );
			this.buttonRandomRB4.Name = "buttonRandomRB4";
			this.buttonRandomRB4.Size = new System.Drawing.Size( 144, 28 );
			this.buttonRandomRB4.TabIndex = 33;
			this.buttonRandomRB4.Text = "Random Device ID";
			this.buttonRandomRB4.UseVisualStyleBackColor = true;
			// 
			// buttonNextRB5
			// 
			this.buttonNextRB5.Location = new System.Drawing.Point( 491, 247 );
			this.buttonNextRB5.Margin = new System.Windows.Forms.Padding( 4 );
			this.buttonNextRB5.Name = "buttonNextRB5";
			this.buttonNextRB5.Size = new System.Drawing.Size( 144, 28 );
			this.buttonNextRB5.TabIndex = 36;
			this.buttonNextRB5.Text = "Next Available";
			this.buttonNextRB5.UseVisualStyleBackColor = true;
			this.buttonNextRB5.Visible = false;
			// 
			// buttonRandomRB5
			// 
			this.buttonRandomRB5.Location = new System.Drawing.Point( 339, 247 );
			this.buttonRandomRB5.Margin = new System.Windows.Forms.Padding( 4 );
			this.buttonRandomRB5.Name = "buttonRandomRB5";
			this.buttonRandomRB5.Size = new System.Drawing.Size( 144, 28 );
			this.buttonRandomRB5.TabIndex = 35;
			this.buttonRandomRB5.Text = "Random Device ID";
			this.buttonRandomRB5.UseVisualStyleBackColor = true;
			// 
			// numericUpDownRB5
			// 
			this.numericUpDownRB5.Hexadecimal = true;
			this.numericUpDownRB5.Location = new System.Drawing.Point( 179, 251 );
			this.numericUpDownRB5.Margin = new System.Windows.Forms.Padding( 4 );
			this.numericUpDownRB5.Maximum = new decimal( new int[] { -1, 255, 0, 0 } );
			this.numericUpDownRB5.Minimum = new decimal( new int[] { 1, 0, 0, 0 } );
			this.numericUpDownRB5.Name = "numericUpDownRB5";
			this.numericUpDownRB5.Size = new System.Drawing.Size( 139, 22 );
			this.numericUpDownRB5.TabIndex = 22;
			this.numericUpDownRB5.Value = new decimal( new int[] { 1, 0, 0, 0 } );
			// 
			// numericUpDownRB4
			// 
			this.numericUpDownRB4.Hexadecimal = true;
			this.numericUpDownRB4.Location = new System.Drawing.Point( 179, 212 );
			this.numericUpDownRB4.Margin = new System.Windows.Forms.Padding( 4 );
			this.numericUpDownRB4.Maximum = new decimal( new int[] { -1, 255, 0, 0 } );
			this.numericUpDownRB4.Minimum = new decimal( new int[] { 1, 0, 0, 0 } );
			this.numericUpDownRB4.Name = "numericUpDownRB4";
			this.numericUpDownRB4.Size = new System.Drawing.Size( 139, 22 );
			this.numericUpDownRB4.TabIndex = 20;
			this.numericUpDownRB4.Value = new decimal( new int[] { 1, 0, 0, 0 } );
			// 
			// numericUpDownRB3
			// 
			this.numericUpDownRB3.Hexadecimal = true;
			this.numericUpDownRB3.Location = new System.Drawing.Point( 179, 172 );
			this.numericUpDownRB3.Margin = new System.Windows.Forms.Padding( 4 );
			this.numericUpDownRB3.Maximum = new decimal( new int[] { -1, 255, 0, 0 } );
			this.numericUpDownRB3.Minimum = new decimal( new int[] { 1, 0, 0, 0 } );
			this.numericUpDownRB3.Name = "numericUpDownRB3";
			this.numericUpDownRB3.Size = new System.Drawing.Size( 139, 22 );
			this.numericUpDownRB3.TabIndex = 18;
			this.numericUpDownRB3.Value = new decimal( new int[] { 1, 0, 0, 0 } );
			// 
			// numericUpDownRB2
			// 
			this.numericUpDownRB2.Hexadecimal = true;
			this.numericUpDownRB2.Location = new System.Drawing.Point( 179, 133 );
			this.numericUpDownRB2.Margin = new System.Windows.Forms.Padding( 4 );
			this.numericUpDownRB2.Maximum = new decimal( new int[] { -1, 255, 0, 0 } );
			this.numericUpDownRB2.Minimum = new decimal( new int[] { 1, 0, 0, 0 } );
			this.numericUpDownRB2.Name = "numericUpDownRB2";
			this.numericUpDownRB2.Size = new System.Drawing.Size( 139, 22 );
			this.numericUpDownRB2.TabIndex = 16;
			this.numericUpDownRB2.Value = new decimal( new int[] { 1, 0, 0, 0 } );
			// 
			// numericUpDownRB1
			// 
			this.numericUpDownRB1.Hexadecimal = true;
			this.numericUpDownRB1.Location = new System.Drawing.Point( 179, 94 );
			this.numericUpDownRB1.Margin = new System.Windows.Forms.Padding( 4 );
			this.numericUpDownRB1.Maximum = new decimal( new int[] { -1, 255, 0, 0 } );
			this.numericUpDownRB1.Minimum = new decimal( new int[] { 1, 0, 0, 0 } );
			this.numericUpDownRB1.Name = "numericUpDownRB1";
			this.numericUpDownRB1.Size = new System.Drawing.Size( 139, 22 );
			this.numericUpDownRB1.TabIndex = 14;
			this.numericUpDownRB1.Value = new decimal( new int[] { 1, 0, 0, 0 } );
			// 
			// numericUpDownDCSerialNumber
			// 
			this.numericUpDownDCSerialNumber.Hexadecimal = true;
			this.numericUpDownDCSerialNumber.Location = new System.Drawing.Point( 179, 54 );
			this.numericUpDownDCSerialNumber.Margin = new System.Windows.Forms.Padding( 4 );
			this.numericUpDownDCSerialNumber.Maximum = new decimal( new int[] { -1, 255, 0, 0 } );
			this.numericUpDownDCSerialNumber.Minimum = new decimal( new int[] { 1, 0, 0, 0 } );
			this.numericUpDownDCSerialNumber.Name = "numericUpDownDCSerialNumber";
			this.numericUpDownDCSerialNumber.Size = new System.Drawing.Size( 139, 22 );
			this.numericUpDownDCSerialNumber.TabIndex = 12;
			this.numericUpDownDCSerialNumber.Value = new decimal( new int[] { 1, 0, 0, 0 } );
			// 
			// numericUpDownMCSerialNumber
			// 
			this.numericUpDownMCSerialNumber.Hexadecimal = true;
			this.numericUpDownMCSerialNumber.Location = new System.Drawing.Point( 179, 15 );
			this.numericUpDownMCSerialNumber.Margin = new System.Windows.Forms.Padding( 4 );
			this.numericUpDownMCSerialNumber.Maximum = new decimal( new int[] { -1, 0, 0, 0 } );
			this.numericUpDownMCSerialNumber.Minimum = new decimal( new int[] { 1, 0, 0, 0 } );
			this.numericUpDownMCSerialNumber.Name = "numericUpDownMCSerialNumber";
			this.numericUpDownMCSerialNumber.Size = new System.Drawing.Size( 139, 22 );
			this.numericUpDownMCSerialNumber.TabIndex = 10;
			this.numericUpDownMCSerialNumber.Value = new decimal( new int[] { 1, 0, 0, 0 } );
			// 
			// EditCubieIISerialNumbers
			// 
			this.AcceptButton = this.buttonSave;
			this.AutoScaleDimensions = new System.Drawing.SizeF( 8F, 16F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size( 508, 347 );
			this.Controls.Add( this.buttonNextRB5 );
			this.Controls.Add( this.buttonRandomRB5 );
			this.Controls.Add( this.buttonNextRB4 );
			this.Controls.Add( this.buttonRandomRB4 );
			this.Controls.Add( this.buttonNextRB3 );
			this.Controls.Add( this.buttonRandomRB3 );
			this.Controls.Add( this.buttonNextRB2 );
			this.Controls.Add( this.buttonRandomRB2 );
			this.Controls.Add( this.buttonNextRB1 );
			this.Controls.Add( this.buttonRandomRB1 );
			this.Controls.Add( this.buttonNextDC );
			this.Controls.Add( this.buttonRandomDC );
			this.Controls.Add( this.buttonNextMC );
			this.Controls.Add( this.buttonRandomMC );
			this.Controls.Add( this.numericUpDownRB5 );
			this.Controls.Add( this.labelRB5 );
			this.Controls.Add( this.numericUpDownRB4 );
			this.Controls.Add( this.labelRB4 );
			this.Controls.Add( this.numericUpDownRB3 );
			this.Controls.Add( this.label5 );
			this.Controls.Add( this.numericUpDownRB2 );
			this.Controls.Add( this.label4 );
			this.Controls.Add( this.numericUpDownRB1 );
			this.Controls.Add( this.label3 );
			this.Controls.Add( this.numericUpDownDCSerialNumber );
			this.Controls.Add( this.label2 );
			this.Controls.Add( this.numericUpDownMCSerialNumber );
			this.Controls.Add( this.label1 );
			this.Controls.Add( this.buttonCancel );
			this.Controls.Add( this.buttonSave );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Margin = new System.Windows.Forms.Padding( 4 );
			this.Name = "EditCubieIISerialNumbers";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Edit Serial Numbers";
			( (System.ComponentModel.ISupportInitialize) ( this.numericUpDownRB5 ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize) ( this.numericUpDownRB4 ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize) ( this.numericUpDownRB3 ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize) ( this.numericUpDownRB2 ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize) ( this.numericUpDownRB1 ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize) ( this.numericUpDownDCSerialNumber ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize) ( this.numericUpDownMCSerialNumber ) ).EndInit();
			this.ResumeLayout( false );
		}

		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonSave;
		private HexFixNumericUpDown numericUpDownMCSerialNumber;
		private System.Windows.Forms.Label label1;
		private HexFixNumericUpDown numericUpDownDCSerialNumber;
		private System.Windows.Forms.Label label2;
		private HexFixNumericUpDown numericUpDownRB1;
		private System.Windows.Forms.Label label3;
		private HexFixNumericUpDown numericUpDownRB2;
		private System.Windows.Forms.Label label4;
		private HexFixNumericUpDown numericUpDownRB3;
		private System.Windows.Forms.Label label5;
		private HexFixNumericUpDown numericUpDownRB4;
		private System.Windows.Forms.Label labelRB4;
		private HexFixNumericUpDown numericUpDownRB5;
		private System.Windows.Forms.Label labelRB5;
		private System.Windows.Forms.Button buttonRandomMC;
		private System.Windows.Forms.Button buttonNextMC;
		private System.Windows.Forms.Button buttonNextDC;
		private System.Windows.Forms.Button buttonRandomDC;
		private System.Windows.Forms.Button buttonNextRB1;
		private System.Windows.Forms.Button buttonRandomRB1;
		private System.Windows.Forms.Button buttonNextRB2;
		private System.Windows.Forms.Button buttonRandomRB2;
		private System.Windows.Forms.Button buttonNextRB3;
		private System.Windows.Forms.Button buttonRandomRB3;
		private System.Windows.Forms.Button buttonNextRB4;
		private System.Windows.Forms.Button buttonRandomRB4;
		private System.Windows.Forms.Button buttonNextRB5;
		private System.Windows.Forms.Button buttonRandomRB5;
	}
}
