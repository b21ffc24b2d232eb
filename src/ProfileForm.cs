/*
 * Waits for a group of background signals and then restores the form's controls on the UI thread.
 * t_processButton takes a SortedList holding "manualEvents" and "reset_color", blocks until every
 * event is set, clears b_tab_cant_switch and hands the color flag to show_button. show_button
 * reposts itself to the UI thread when needed, may reset highlighted control colors on the
 * selected tab, and then enables or disables buttons based on save-param mode, the chosen printer
 * and the selected tab.
 */
using System;
using System.Windows.Forms;

using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace NewDiagTool
{
    public partial class ProfileForm : Form
    {
        private void t_processButton(object o)
        {
            // The argument must be a SortedList whose "manualEvents" entry is a
            // List<ManualResetEvent> and whose "reset_color" entry is a boxed bool.
            SortedList val_list = (SortedList)o;
            foreach (
                ManualResetEvent item in
                    (List<ManualResetEvent>) val_list["manualEvents"])
            {
                // The events are waited on one by one, so the loop ends only once all of them have
                // been set, whatever order they are set in.
                item.WaitOne();
            }
            // Cleared only after every wait has returned, so tab switching stays blocked until all
            // the work has signaled.
            b_tab_cant_switch = false;
            show_button(val_list["reset_color"]);
        }

        private void show_button(object b_reset_color)
        {
            if (this.InvokeRequired)
            {
                myUICallBack_1 callback = new myUICallBack_1(show_button);
                // BeginInvoke queues the same call on the UI thread without waiting, so the caller
                // returns at once and the queued call finds InvokeRequired false.
                BeginInvoke(callback, new object[] { b_reset_color });
                return;
            }
            if ((bool) b_reset_color)
            {
                // Only direct children of the page named by tab_sel are checked; any whose
                // BackColor equals changed_color is set back to system_font_color.
                for (int i = 0; i < Controls["tabControl1"].Controls[tab_sel].Controls.Count; i++)
                {
                    if (Controls["tabControl1"].Controls[tab_sel].Controls[i].BackColor.Equals(changed_color))
                    {
                        Controls["tabControl1"].Controls[tab_sel].Controls[i].BackColor = system_font_color;
                    }
                }
            }

            label32.Visible = _kcodes_mac_has_00;
            ButtonConfigSet.Enabled = true;
            // The selected item's text must be at least two characters long for the Substring test
            // below; a name such as "Printer x" ends in " x" and disables ButtonConfigSet.
            string value = ComboPrinter.SelectedItem.ToString();
            // The branches are tested in order and only the first match applies; save-param mode
            // also removes the ethernet, bluetooth, bad-dot and info tabs if they are present.
            if (b_save_param_mode)
            {
                ButtonConfigSet.Enabled = true;
                ButtonRead.Enabled = false;
                if (tabControl1.TabPages.ContainsKey(str_tab_ethernet))
                {
                    tabControl1.TabPages.Remove(tabControl1.TabPages[str_tab_ethernet]);
                }
                if (tabControl1.TabPages.ContainsKey(str_tab_bluetooth))
                {
                    tabControl1.TabPages.Remove(tabControl1.TabPages[str_tab_bluetooth]);
                }
                if (tabControl1.TabPages.ContainsKey(str_tab_baddot))
                {
                    tabControl1.TabPages.Remove(tabControl1.TabPages[str_tab_baddot]);
                }
                if (tabControl1.TabPages.ContainsKey(str_tab_info))
                {
                    tabControl1.TabPages.Remove(tabControl1.TabPages[str_tab_info]);
                }
            }
            else if (value.Substring(value.Length - 2, 2).Equals(" x"))
            {
                ButtonConfigSet.Enabled = false;
            }
            else if (tab_sel.Equals(str_tab_info) || tab_sel.Equals(str_tab_ethernet) ||
                     tab_sel.Equals(str_tab_battery))
            {
                ButtonConfigSet.Enabled = false;
                if (!ButtonSetIP.Enabled)
                {
                    ButtonSetIP.Enabled = true;
                }
                if (!ButtonSetPrinterName.Enabled)
                {
                    ButtonSetPrinterName.Enabled = true;
                }
                if (!ButtonSetRaw.Enabled)
                {
                    ButtonSetRaw.Enabled = true;
                }
                ButtonResetC.Enabled = true;
                ButtonResetM.Enabled = true;
                if (tab_sel.Equals(str_tab_info) || tab_sel.Equals(str_tab_ethernet) ||
                    tab_sel.Equals(str_tab_battery))
                {
                    ButtonRead.Enabled = true;
                }         
            }
            else if (tab_sel.Equals(str_tab_bluetooth) && rgBTDevType1.Checked && !ScanBT.Enabled)
            {
                ButtonConfigSet.Enabled = false;
            }
            else if ((tab_sel.Equals(str_tab_bluetooth) && rgBTDevType2.Checked) || tab_sel.Equals(str_tab_param))
            {
                ButtonConfigSet.Enabled = false;
                ButtonRead.Enabled = false;
            }
            else
            {
                if (tab_sel.Equals(str_tab_wifi) && (!EditWiFiSSID.Enabled || _kcodes_mac_has_00))
                {
                    ButtonConfigSet.Enabled = false;
                }
                else if (tab_sel.Equals(str_tab_baddot))
                {
                    // On the bad-dot tab, the action buttons follow the enabled state of
                    // ComboBoxBadDotScan.
                    ButtonConfigSet.Enabled = ComboBoxBadDotScan.Enabled;
                    ButtonConditionPlusOne.Enabled = ComboBoxBadDotScan.Enabled;
                    ButtonGetTphBadDotInfo.Enabled = ComboBoxBadDotScan.Enabled;
                    ButtonSelftestPattern.Enabled = ComboBoxBadDotScan.Enabled;
                    ButtonRead.Enabled = true;
                }
                else if (!tab_sel.Equals(str_tab_param) && !b_save_param_mode)
                {
                    ButtonRead.Enabled = true;
                }
            }
            // Applied after the branch chain, so btnSetToModule is disabled for this Bluetooth
            // device type whichever branch ran.
            if (tab_sel.Equals(str_tab_bluetooth) && rgBTDevType2.Checked)
            {
                btnSetToModule.Enabled = false;
            }
            // The printer selector is re-enabled on every path that reaches the end.
            ComboPrinter.Enabled = true;
        }
    }
}
