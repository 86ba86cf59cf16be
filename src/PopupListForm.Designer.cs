namespace Vector.PopupList {
	partial class PopupListForm {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.mBoundsResetTimer = new System.Windows.Forms.Timer(this.components);
			this.mPopupListView = new Vector.PopupList.PopupListView();
			this.SuspendLayout();
			// 
			// mBoundsResetTimer
			// 
			this.mBoundsResetTimer.Interval = 1;
			this.mBoundsResetTimer.Tick += new System.EventHandler(this.mBoundsResetTimer_Tick);
			// 
			// mPopupListView
			// 
			this.mPopupListView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.mPopupListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mPopupListView.FullRowSelect = true;
			this.mPopupListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.mPopupListView.HideSelection = false;
			this.mPopupListView.LabelWrap = false;
			this.mPopupListView.Location = new System.Drawing.Point(0, 0);
			this.mPopupListView.MultiSelect = false;
			this.mPopupListView.Name = "mListControl";
			this.mPopupListView.OwnerDraw = true;
			this.mPopupListView.ShowFocusCuesForSelection = false;
			this.mPopupListView.ShowGroups = false;
			this.mPopupListView.Size = new System.Drawing.Size(196, 108);
			this.mPopupListView.TabIndex = 0;
			this.mPopupListView.TabStop = false;
			this.mPopupListView.UseCompatibleStateImageBehavior = false;
			this.mPopupListView.View = System.Windows.Forms.View.Details;
			this.mPopupListView.VirtualMode = true;
			// 
			// PopupListForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(196, 108);
			this.ControlBox = false;
			this.Controls.Add(this.mPopupListView);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(16, 16);
			this.Name = "PopupListForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "PopupListForm";
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Timer mBoundsResetTimer;
	}
}
