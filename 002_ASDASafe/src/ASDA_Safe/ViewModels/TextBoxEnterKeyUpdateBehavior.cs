/*
 * A WPF behavior that makes Enter in a TextBox move keyboard focus to the next control. It
 * subscribes to KeyDown when attached and unsubscribes when detaching.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace ASDA_Safe.ViewModels
{
    public class TextBoxEnterKeyUpdateBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            if (this.AssociatedObject != null)
            {
                base.OnAttached();
                this.AssociatedObject.KeyDown += AssociatedObject_KeyDown;
            }
        }

        protected override void OnDetaching()
        {
            if (this.AssociatedObject != null)
            {
                this.AssociatedObject.KeyDown -= AssociatedObject_KeyDown;
                base.OnDetaching();
            }
        }

        void AssociatedObject_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox item = sender as TextBox;

            if (item != null)
            {
                switch (e.Key)
                {
                    case Key.Return:
                        if (e.Key == Key.Return)
                        {                          
                            // Handled is left unset, so other KeyDown handlers still see Enter.
                            // Because TextBox.Text updates its binding on LostFocus by default,
                            // leaving the box pushes its text to the source.
                            item.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        }
                        break;
                    }
            }
        }
    }
}
