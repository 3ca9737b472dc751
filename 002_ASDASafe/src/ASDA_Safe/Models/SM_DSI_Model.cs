/*
 * Presents one safety digital input channel, chosen by index, for WPF binding, and reads and
 * writes its configured function through a shared SM_DSIO_Worker. Every read of DSI_Func compares
 * the values held by MCU A and MCU B; on a mismatch it sets DSI_HasError and a localized hint,
 * which DSIColor and DSI_Hint expose. DSI_Status reads the input's state from the MCU type given
 * at construction.
 */
using System;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows;
using System.Linq.Expressions;
using ValvoRix;

namespace ASDA_Safe.Models
{
    public class SM_DSI_Model : INotifyPropertyChanged
    {
        /// <summary>
        /// Channel index passed to every worker call.
        /// </summary>
        private ushort index;
        private SM_DSIO_Worker sm_DIO_worker;
        private MCU_Type mucType;
        private bool hasError = false;
        private string _DSI_Name;
        private string _dsiHint = string.Empty;

        public SM_DSI_Model(string name, ushort idx, MCU_Type mcu, SM_DSIO_Worker pDIO_Worker)
        {
            this._DSI_Name = name;
            this.index = idx;
            this.mucType = mcu;
            this.sm_DIO_worker = pDIO_Worker;
        }

        public Brush DSIColor
        {
            get
            {
                if (!hasError)
                    return Brushes.Black;
                else
                    return Brushes.Red;
            }
        }

        /// <summary>
        /// Clearing the error also clears the hint; only DSIColor is notified, not DSI_HasError
        /// itself.
        /// </summary>
        public bool DSI_HasError
        {
            get
            {
                return this.hasError;
            }
            set
            {
                this.hasError = value;
                if (!this.hasError)
                    DSI_Hint = string.Empty;

                OnPropertyChanged(() => DSIColor);
            }
        }

        public string DSI_Hint
        {
            get
            {
                return this._dsiHint;
            }
            set
            {
                this._dsiHint = value;
                OnPropertyChanged(() => DSI_Hint);
            }
        }

        public string DSI_Name
        {
            get
            {
                return this._DSI_Name;
            }
        }

        /// <summary>
        /// Each read resets the error first, so a mismatch stays flagged only while the two MCUs
        /// still disagree.
        /// </summary>
        public DSI_CODE DSI_Func
        {
            get
            {
                DSI_CODE refVal;
                DSI_CODE parVal;
                DSI_HasError = false;
                this.sm_DIO_worker.Get_DSI_AB(this.index, out refVal, out parVal);
                if (refVal != parVal)
                {
                    DSI_HasError = true;
                    DSI_Hint = GlobalVar.LoadMessage("msgMCUDifferent", "Parameter value out of sync detected:") + "\nMCU A = " + refVal.ToString() + "\nMCU B = " + parVal.ToString() + "\n\n" + GlobalVar.LoadMessage("msgDownloadAgain", "Please reassign the value and download parameter again.");
                }
                // Uses MCU A's value unless it is DSI_None, and then MCU B's value. For example, A
                // = DSI_None and B = some code X returns X, and the mismatch is still flagged.
                return (refVal == ValvoRix.DSI_CODE.DSI_None ? parVal : refVal);
            }
            set
            {
                // A rejected write shows the worker's message. The notification below is raised
                // either way, so the binding re-reads the value the worker now holds.
                if(!this.sm_DIO_worker.Set_DSIFunction(this.index, value))
                    System.Windows.MessageBox.Show(sm_DIO_worker.GetDebugMsg(), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);

                OnPropertyChanged(() => DSI_Func);
            }
        }

        /// <summary>
        /// Reads the input state from the MCU chosen by the MCU_Type passed to the constructor.
        /// After a failure the message box appears first, and the result follows whatever the
        /// worker wrote to rtnStatus.
        /// </summary>
        public Status_Item DSI_Status
        {
            get
            {
                bool rtnStatus;
                if (!this.sm_DIO_worker.Get_DSI_Status(this.index, this.mucType, out rtnStatus))
                    System.Windows.MessageBox.Show(sm_DIO_worker.GetDebugMsg(), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);

                return (rtnStatus ? Status_Item.Activated : Status_Item.Released);
            }
        }

        #region INotifyPropertyChanged
        /// <summary>  
        /// Property changed inform mechanim  
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the member name taken from a lambda such as () =&gt;
        /// DSI_Hint; a body that is not a member access raises nothing.
        /// </summary>
        public void OnPropertyChanged<T>(Expression<Func<T>> propertyName)
        {
            if (this.PropertyChanged != null)
            {
                MemberExpression me = propertyName.Body as MemberExpression;
                if (me != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(me.Member.Name));
                }
            }
        }
        #endregion


    }
}
