using System.Windows;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// Parameter reset dialog of FactoryResetViewModel.
    /// </summary>
    public partial class FactoryResetView : Window
    {
        public FactoryResetView()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them by their x:Name values.
            InitializeComponent();
        }
    }
}
