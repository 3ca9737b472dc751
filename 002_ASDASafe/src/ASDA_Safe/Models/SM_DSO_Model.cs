/*
 * Presents one safety digital output channel, chosen by index, for WPF binding, and reads and
 * writes its function through a shared SM_DSIO_Worker. Reading DSO_Func checks that MCU A and MCU
 * B agree; if they do not, it sets DSOHasError plus a localized hint, which turns DSOColor red.
 * DSO_Control reports the output's current ON or OFF state.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Linq.Expressions;
using ValvoRix;

namespace ASDA_Safe.Models
{
    public class SM_DSO_Model : System.ComponentModel.INotifyPropertyChanged
    {
        private string _DSO_Name;
        private ushort index;
        private SM_DSIO_Worker sm_DIO_worker;
        /// <summary>
        /// Reset at the start of each DSO_Func read and set again on a mismatch; DSOColor maps true
        /// to red and false to black.
        /// </summary>
        private bool hasError = false;

        public Brush DSOColor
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
        /// False also empties DSO_Hint, and the notification goes only to DSOColor.
        /// </summary>
        public bool DSOHasError
        {
            get
            {
                return this.hasError;
            }
            set
            {
                this.hasError = value;
                if(!this.hasError)
                    DSO_Hint = string.Empty;
                
                OnPropertyChanged(() => DSOColor);
            }
        }

        public string DSO_Hint
        {
            get
            {
                return this._dsoHint;
            }
            set
            {
                this._dsoHint = value;
                OnPropertyChanged(() => DSO_Hint);
            }
        }
        private string _dsoHint = string.Empty;

        public SM_DSO_Model(string name, ushort idx, SM_DSIO_Worker pDIO_Worker)
        {
            this._DSO_Name = name;
            this.index = idx;
            this.sm_DIO_worker = pDIO_Worker;
        }

        public string DSO_Name
        {
            get
            {
                return this._DSO_Name;
            }
        }

        public DSO_CODE DSO_Func
        {
            get
            {
                DSO_CODE refVal;
                DSO_CODE parVal;
                // The error state is rebuilt on every read, which clears any hint left by the
                // previous read before the comparison.
                DSOHasError = false;
                this.sm_DIO_worker.Get_DSO_AB(this.index, out refVal, out parVal);
                if (refVal != parVal)
                {
                    DSOHasError = true;
                    DSO_Hint = GlobalVar.LoadMessage("msgMCUDifferent", "Parameter value out of sync detected:") + "\nMCU A = " + refVal.ToString() + "\nMCU B = " + parVal.ToString() + "\n\n" + GlobalVar.LoadMessage("msgDownloadAgain", "Please reassign the value and download parameter again.");
                }
                // Takes MCU A's value unless it is DSO_None, and then MCU B's. For example, A =
                // DSO_None and B = X yields X while the error stays set.
                return (refVal == ValvoRix.DSO_CODE.DSO_None ? parVal : refVal);
            }
            set
            {
                // Failed writes are reported in a message box. DSO_Func is notified regardless, so
                // the view shows the stored value again.
                if (!this.sm_DIO_worker.Set_DSOFunction(this.index, value))
                    System.Windows.MessageBox.Show(sm_DIO_worker.GetDebugMsg(), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);

                OnPropertyChanged(() => DSO_Func);
            }
        }

        public Control_Item DSO_Control
        {
            get
            {
                bool rtnStatus;
                // Unlike DSI_Status, this call passes no MCU type. On failure the message box
                // appears, then ON or OFF follows whatever the worker returned in rtnStatus.
                if (!this.sm_DIO_worker.Get_DSO_Control(this.index, out rtnStatus))
                    System.Windows.MessageBox.Show(sm_DIO_worker.GetDebugMsg(), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);

                return (rtnStatus ? Control_Item.ON : Control_Item.OFF);
            }
        }
        #region INotifyPropertyChanged
        /// <summary>  
        /// Property changed inform mechanim  
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only member-access lambdas raise an event, and the member's name becomes the changed
        /// property's name.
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
