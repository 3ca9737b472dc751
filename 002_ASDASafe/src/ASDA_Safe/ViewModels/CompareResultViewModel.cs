/*
 * Shows the outcome of comparing two named sources as a table of rows. The constructor stores both
 * source names and then turns each comma-separated difference string into a DifferentItem row in a
 * bindable collection. If any string cannot be parsed, the exception text is logged through the
 * debug message and a localized error box is shown.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Windows;

namespace ASDA_Safe.ViewModels
{
    public class CompareResultViewModel : Screen
    {
        /// <summary>
        /// The field is public, and BuildItemList fills it directly, so added rows raise collection
        /// change notifications but no DifferentList property notification.
        /// </summary>
        public BindableCollection<DifferentItem> differentList = new BindableCollection<DifferentItem>();

        public BindableCollection<DifferentItem> DifferentList
        {
            get { return differentList; }
            set 
            { 
                differentList = value;
                NotifyOfPropertyChange(() => DifferentList);
            }
        }

        private string _sourceNameA = string.Empty;
        public string SourceNameA
        {
            get { return _sourceNameA; }
            set 
            { 
                _sourceNameA = value;
                NotifyOfPropertyChange(() => SourceNameA);
            }
        }

        private string _sourceNameB = string.Empty;
        public string SourceNameB
        {
            get { return _sourceNameB; }
            set 
            { 
                _sourceNameB = value;
                NotifyOfPropertyChange(() => SourceNameB);
            }
        }


        public CompareResultViewModel(string sourceNameA, string sourceNameB, List<string> diffInfoList)
        {
            SourceNameA = sourceNameA;
            SourceNameB = sourceNameB;

            // A failed parse is reported from inside the constructor, so the error box appears
            // while the view model is still being created.
            if (BuildItemList(diffInfoList) == false)
            {
                MessageBox.Show(GlobalVar.LoadMessage("msgErrorOccurd", "Error Occurd"), GlobalVar.AppTitle, 
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private bool BuildItemList(List<string> InfoStrList)
        {
            try
            {
                // Clearing first makes the list hold only this input; a null input list throws
                // here and is caught, giving false.
                differentList.Clear();
                
                for (int i = 0; i < InfoStrList.Count; i++)
                {
                    // Each entry needs at least three comma fields: "Speed,100,200" gives title
                    // Speed, A 100, B 200. Fewer fields throw and are caught, leaving rows added
                    // so far in the list; extra fields are ignored.
                    string[] splittedStr = InfoStrList[i].Split(',');
                    differentList.Add(new DifferentItem()
                        {
                            ItemTitle = splittedStr[0],
                            DiffInfoA = splittedStr[1],
                            DiffInfoB = splittedStr[2]
                        });
                }

                return true;
            }
            catch (Exception e)
            {
                debugMsg = "::BuildItemList()" + e.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }

            return false;
        }

        /// <summary>
        /// 取每個class除錯用的訊息
        /// </summary>
        /// <returns></returns>
        public string GetDebugMsg()
        {
            // The result is the class name followed by the last recorded message, for example
            // "CompareResultViewModel::BuildItemList()" plus the exception text.
            return this.GetType().Name + debugMsg;
        }
        private string debugMsg = string.Empty;
    }
}
