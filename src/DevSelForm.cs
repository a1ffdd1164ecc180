/*
 * The caller shows this window as a dialog, then reads index after it closes. The OK button has
 * DialogResult OK and is also the AcceptButton, so Enter or a click first runs the Click handler,
 * which copies the selection into index, and then closes the dialog with OK. Closing it any other
 * way leaves index at 0, so a caller that must know whether OK was pressed has to check the
 * DialogResult.
 */
using System.Windows.Forms;

namespace Client
{
    /// <summary>
    /// 启动时的型号选择窗口: 列出传入的全部型号, 点击"确定"后 index 为所选的一项, 否则保持为 0。
    /// </summary>
    public class DevSelForm : Form
    {
        public int index = 0;
        private ComboBox ComboBox_Dev;
        private Button Btn_OK;

        public DevSelForm(string[] items)
        {
            this.ComboBox_Dev = new System.Windows.Forms.ComboBox();
            this.Btn_OK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // ComboBox_Dev
            // 
            this.ComboBox_Dev.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // DropDownList allows only these items, so after the next line SelectedIndex stays
            // within them.
            this.ComboBox_Dev.Items.AddRange(items);
            this.ComboBox_Dev.Location = new System.Drawing.Point(22, 22);
            this.ComboBox_Dev.Name = "ComboBox_Dev";
            this.ComboBox_Dev.Size = new System.Drawing.Size(400, 24);
            // Throws if items is empty, since there is then no index 0.
            this.ComboBox_Dev.SelectedIndex = 0;
            // 
            // Btn_OK
            // 
            this.Btn_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Btn_OK.Location = new System.Drawing.Point(324, 62);
            this.Btn_OK.Name = "Btn_OK";
            this.Btn_OK.Size = new System.Drawing.Size(98, 29);
            this.Btn_OK.Text = "确定";
            this.Btn_OK.Click += (sender, e) => index = ComboBox_Dev.SelectedIndex;
            // 
            // DevSelForm
            // 
            this.AcceptButton = this.Btn_OK;
            this.ClientSize = new System.Drawing.Size(444, 110);
            this.Controls.Add(this.ComboBox_Dev);
            this.Controls.Add(this.Btn_OK);
            this.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DevSelForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "请选择设备型号";
            this.ResumeLayout(false);
        }
    }
}
