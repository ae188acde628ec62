namespace ZenreZo
{
    partial class Control_ObjectLookup
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tableLayout = new System.Windows.Forms.TableLayoutPanel();
            this.cbObjects = new System.Windows.Forms.ComboBox();
            this.cbObjectTypes = new System.Windows.Forms.ComboBox();
            this.tableLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayout
            // 
            this.tableLayout.ColumnCount = 2;
            this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 35F));
            this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 65F));
            this.tableLayout.Controls.Add(this.cbObjects, 1, 0);
            this.tableLayout.Controls.Add(this.cbObjectTypes, 0, 0);
            this.tableLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayout.Location = new System.Drawing.Point(0, 0);
            this.tableLayout.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayout.Name = "tableLayout";
            this.tableLayout.RowCount = 1;
            this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.tableLayout.Size = new System.Drawing.Size(330, 21);
            this.tableLayout.TabIndex = 0;
            // 
            // cbObjects
            // 
            this.cbObjects.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cbObjects.FormattingEnabled = true;
            this.cbObjects.Location = new System.Drawing.Point(118, 0);
            this.cbObjects.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.cbObjects.Name = "cbObjects";
            this.cbObjects.Size = new System.Drawing.Size(212, 21);
            this.cbObjects.TabIndex = 1;
            this.cbObjects.DropDown += new System.EventHandler(this.cbObjects_DropDownOpened);
            this.cbObjects.SelectedIndexChanged += new System.EventHandler(this.cbObjects_SelectedIndexChanged);
            this.cbObjects.SelectionChangeCommitted += new System.EventHandler(this.cbObjects_SelectionChangeCommitted);
            this.cbObjects.TextUpdate += new System.EventHandler(this.cbObjects_TextChanged);
            this.cbObjects.DropDownClosed += new System.EventHandler(this.cbObjects_DropDownClosed);
            this.cbObjects.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cbObjects_KeyDown);
            this.cbObjects.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cbObjects_KeyPress);
            this.cbObjects.LostFocus += new System.EventHandler(this.cbObjects_SelectionChangeCommitted);
            // 
            // cbObjectTypes
            // 
            this.cbObjectTypes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cbObjectTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbObjectTypes.FormattingEnabled = true;
            this.cbObjectTypes.Location = new System.Drawing.Point(0, 0);
            this.cbObjectTypes.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.cbObjectTypes.Name = "cbObjectTypes";
            this.cbObjectTypes.Size = new System.Drawing.Size(112, 21);
            this.cbObjectTypes.TabIndex = 0;
            this.cbObjectTypes.SelectionChangeCommitted += new System.EventHandler(this.cbObjectTypes_SelectionChangeCommitted);
            // 
            // Control_ObjectLookup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayout);
            this.MaximumSize = new System.Drawing.Size(999999, 21);
            this.MinimumSize = new System.Drawing.Size(0, 21);
            this.Name = "Control_ObjectLookup";
            this.Size = new System.Drawing.Size(330, 21);
            this.tableLayout.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel tableLayout;
        private System.Windows.Forms.ComboBox cbObjectTypes;
        private System.Windows.Forms.ComboBox cbObjects;
    }
}
