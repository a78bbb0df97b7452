namespace Biorhythm
{
  public partial class Form1 : global::System.Windows.Forms.Form
  {
    // Form overrides dispose to clean up the component list.
    [global::System.Diagnostics.DebuggerNonUserCode()]
    protected override void Dispose(bool disposing)
    {
      try
      {
        if (disposing && components != null)
        {
          components.Dispose();
        }
      }
      finally
      {
        base.Dispose(disposing);
      }
    }

    // Required by the Windows Form Designer
    private global::System.ComponentModel.IContainer components;

    // NOTE: The following procedure is required by the Windows Form Designer
// It can be modified using the Windows Form Designer.  
// Do not modify it using the code editor.
    [global::System.Diagnostics.DebuggerStepThrough()]
    private void InitializeComponent()
    {
      this.btnGenerate = new global::System.Windows.Forms.Button();
      this.btnGenerate.Click += new global::System.EventHandler(this.btnGenerate_Click);
      this.txtName = new global::System.Windows.Forms.TextBox();
      this.Label1 = new global::System.Windows.Forms.Label();
      this.dtpBirthdate = new global::System.Windows.Forms.DateTimePicker();
      this.Label2 = new global::System.Windows.Forms.Label();
      this.dtpTargetDate = new global::System.Windows.Forms.DateTimePicker();
      this.Label4 = new global::System.Windows.Forms.Label();
      this.chartBiorhythm = new global::System.Windows.Forms.DataVisualization.Charting.Chart();
      this.GroupBox1 = new global::System.Windows.Forms.GroupBox();
      this.txtOutput = new global::System.Windows.Forms.TextBox();
      this.GroupBox2 = new global::System.Windows.Forms.GroupBox();
      this.txtASCII = new global::System.Windows.Forms.TextBox();
      this.dgvMonth = new global::System.Windows.Forms.DataGridView();
      this.GroupBox3 = new global::System.Windows.Forms.GroupBox();
      this.txtAlerts = new global::System.Windows.Forms.TextBox();
      ((global::System.ComponentModel.ISupportInitialize)this.chartBiorhythm).BeginInit();
      this.GroupBox1.SuspendLayout();
      this.GroupBox2.SuspendLayout();
      ((global::System.ComponentModel.ISupportInitialize)this.dgvMonth).BeginInit();
      this.GroupBox3.SuspendLayout();
      this.SuspendLayout();
      // 
      // btnGenerate
      // 
      this.btnGenerate.AutoSize = true;
      this.btnGenerate.Location = new global::System.Drawing.Point(186, 563);
      this.btnGenerate.Margin = new global::System.Windows.Forms.Padding(3, 4, 3, 4);
      this.btnGenerate.Name = "btnGenerate";
      this.btnGenerate.Size = new global::System.Drawing.Size(145, 30);
      this.btnGenerate.TabIndex = 0;
      this.btnGenerate.Text = "Build Calendar";
      this.btnGenerate.UseVisualStyleBackColor = true;
      // 
      // txtName
      // 
      this.txtName.Location = new global::System.Drawing.Point(61, 565);
      this.txtName.Name = "txtName";
      this.txtName.Size = new global::System.Drawing.Size(85, 27);
      this.txtName.TabIndex = 1;
      // 
      // Label1
      // 
      this.Label1.AutoSize = true;
      this.Label1.Location = new global::System.Drawing.Point(13, 568);
      this.Label1.Name = "Label1";
      this.Label1.Size = new global::System.Drawing.Size(54, 20);
      this.Label1.TabIndex = 2;
      this.Label1.Text = "Name:";
      // 
      // dtpBirthdate
      // 
      this.dtpBirthdate.Location = new global::System.Drawing.Point(131, 490);
      this.dtpBirthdate.Name = "dtpBirthdate";
      this.dtpBirthdate.Size = new global::System.Drawing.Size(200, 27);
      this.dtpBirthdate.TabIndex = 3;
      // 
      // Label2
      // 
      this.Label2.AutoSize = true;
      this.Label2.Location = new global::System.Drawing.Point(17, 495);
      this.Label2.Name = "Label2";
      this.Label2.Size = new global::System.Drawing.Size(108, 20);
      this.Label2.TabIndex = 4;
      this.Label2.Text = "Birth Date:";
      // 
      // dtpTargetDate
      // 
      this.dtpTargetDate.CustomFormat = "MMMM yyyy";
      this.dtpTargetDate.Format = global::System.Windows.Forms.DateTimePickerFormat.Custom;
      this.dtpTargetDate.Location = new global::System.Drawing.Point(131, 523);
      this.dtpTargetDate.Name = "dtpTargetDate";
      this.dtpTargetDate.ShowUpDown = true;
      this.dtpTargetDate.Size = new global::System.Drawing.Size(200, 27);
      this.dtpTargetDate.TabIndex = 8;
      // 
      // Label4
      // 
      this.Label4.AutoSize = true;
      this.Label4.Location = new global::System.Drawing.Point(8, 530);
      this.Label4.Name = "Label4";
      this.Label4.Size = new global::System.Drawing.Size(117, 20);
      this.Label4.TabIndex = 9;
      this.Label4.Text = "Shown Month:";
      // 
      // chartBiorhythm
      // 
      global::System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new global::System.Windows.Forms.DataVisualization.Charting.ChartArea();
      global::System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new global::System.Windows.Forms.DataVisualization.Charting.Legend();
      global::System.Windows.Forms.DataVisualization.Charting.Series series1 = new global::System.Windows.Forms.DataVisualization.Charting.Series();
      chartArea1.Name = "ChartArea1";
      this.chartBiorhythm.ChartAreas.Add(chartArea1);
      legend1.Name = "Legend1";
      this.chartBiorhythm.Legends.Add(legend1);
      this.chartBiorhythm.Location = new global::System.Drawing.Point(14, 20);
      this.chartBiorhythm.Name = "chartBiorhythm";
      series1.ChartArea = "ChartArea1";
      series1.Legend = "Legend1";
      series1.Name = "Series1";
      this.chartBiorhythm.Series.Add(series1);
      this.chartBiorhythm.Size = new global::System.Drawing.Size(500, 324);
      this.chartBiorhythm.TabIndex = 10;
      this.chartBiorhythm.Text = "Chart1";
      // 
      // GroupBox1
      // 
      this.GroupBox1.Controls.Add(this.txtOutput);
      this.GroupBox1.Controls.Add(this.chartBiorhythm);
      this.GroupBox1.Location = new global::System.Drawing.Point(8, 2);
      this.GroupBox1.Name = "GroupBox1";
      this.GroupBox1.Size = new global::System.Drawing.Size(530, 468);
      this.GroupBox1.TabIndex = 12;
      this.GroupBox1.TabStop = false;
      // 
      // txtOutput
      // 
      this.txtOutput.Location = new global::System.Drawing.Point(14, 359);
      this.txtOutput.Multiline = true;
      this.txtOutput.Name = "txtOutput";
      this.txtOutput.ScrollBars = global::System.Windows.Forms.ScrollBars.Vertical;
      this.txtOutput.Size = new global::System.Drawing.Size(400, 89);
      this.txtOutput.TabIndex = 11;
      // 
      // GroupBox2
      // 
      this.GroupBox2.Controls.Add(this.txtASCII);
      this.GroupBox2.Location = new global::System.Drawing.Point(555, 302);
      this.GroupBox2.Name = "GroupBox2";
      this.GroupBox2.Size = new global::System.Drawing.Size(320, 250);
      this.GroupBox2.TabIndex = 13;
      this.GroupBox2.TabStop = false;
      // 
      // txtASCII
      // 
      this.txtASCII.Location = new global::System.Drawing.Point(14, 20);
      this.txtASCII.Multiline = true;
      this.txtASCII.Name = "txtASCII";
      this.txtASCII.Size = new global::System.Drawing.Size(286, 212);
      this.txtASCII.TabIndex = 0;
      // 
      // dgvMonth
      // 
      this.dgvMonth.AllowUserToAddRows = false;
      this.dgvMonth.AutoSizeColumnsMode = global::System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
      this.dgvMonth.ColumnHeadersHeightSizeMode = global::System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.dgvMonth.Location = new global::System.Drawing.Point(14, 20);
      this.dgvMonth.Name = "dgvMonth";
      this.dgvMonth.RowHeadersWidth = 51;
      this.dgvMonth.RowTemplate.Height = 24;
      this.dgvMonth.Size = new global::System.Drawing.Size(421, 260);
      this.dgvMonth.TabIndex = 0;
      // 
      // GroupBox3
      // 
      this.GroupBox3.Controls.Add(this.dgvMonth);
      this.GroupBox3.Location = new global::System.Drawing.Point(555, 2);
      this.GroupBox3.Name = "GroupBox3";
      this.GroupBox3.Size = new global::System.Drawing.Size(451, 294);
      this.GroupBox3.TabIndex = 14;
      this.GroupBox3.TabStop = false;
      // 
      // txtAlerts
      // 
      this.txtAlerts.Location = new global::System.Drawing.Point(555, 565);
      this.txtAlerts.Name = "txtAlerts";
      this.txtAlerts.Size = new global::System.Drawing.Size(300, 27);
      this.txtAlerts.TabIndex = 15;
      this.txtAlerts.Visible = false;
      // 
      // Form1
      // 
      this.AutoScaleDimensions = new global::System.Drawing.SizeF(9.0f, 20.0f);
      this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new global::System.Drawing.Size(1018, 619);
      this.Controls.Add(this.txtAlerts);
      this.Controls.Add(this.GroupBox3);
      this.Controls.Add(this.btnGenerate);
      this.Controls.Add(this.txtName);
      this.Controls.Add(this.GroupBox2);
      this.Controls.Add(this.Label1);
      this.Controls.Add(this.GroupBox1);
      this.Controls.Add(this.Label2);
      this.Controls.Add(this.dtpBirthdate);
      this.Controls.Add(this.dtpTargetDate);
      this.Controls.Add(this.Label4);
      this.Font = new global::System.Drawing.Font("Consolas", 10.2f, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Margin = new global::System.Windows.Forms.Padding(3, 4, 3, 4);
      this.MaximizeBox = false;
      this.Name = "Form1";
      this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Biorhythm Calculator";
      ((global::System.ComponentModel.ISupportInitialize)this.chartBiorhythm).EndInit();
      this.GroupBox1.ResumeLayout(false);
      this.GroupBox1.PerformLayout();
      this.GroupBox2.ResumeLayout(false);
      this.GroupBox2.PerformLayout();
      ((global::System.ComponentModel.ISupportInitialize)this.dgvMonth).EndInit();
      this.GroupBox3.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    internal global::System.Windows.Forms.Button btnGenerate;
    internal global::System.Windows.Forms.TextBox txtName;
    internal global::System.Windows.Forms.Label Label1;
    internal global::System.Windows.Forms.DateTimePicker dtpBirthdate;
    internal global::System.Windows.Forms.Label Label2;
    internal global::System.Windows.Forms.DateTimePicker dtpTargetDate;
    internal global::System.Windows.Forms.Label Label4;
    internal global::System.Windows.Forms.DataVisualization.Charting.Chart chartBiorhythm;
    internal global::System.Windows.Forms.GroupBox GroupBox1;
    internal global::System.Windows.Forms.GroupBox GroupBox2;
    internal global::System.Windows.Forms.DataGridView dgvMonth;
    internal global::System.Windows.Forms.GroupBox GroupBox3;
    internal global::System.Windows.Forms.TextBox txtASCII;
    internal global::System.Windows.Forms.TextBox txtOutput;
    internal global::System.Windows.Forms.TextBox txtAlerts;
  }
}
