using System.Windows;
using System.Windows.Controls;

namespace WDUtilities
{
	/// <summary>
	/// Helper class to bind PasswordBox with a string property instead of a SecureString
	/// </summary>
    public static class PasswordBoxAssistant
    {
        /// <summary>
        /// Attached to a PasswordBox, this holds the plain-text password so it can be data-bound;
        /// it has effect only where BindPassword is true.
        /// </summary>
        public static readonly DependencyProperty BoundPassword = DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordBoxAssistant),
            new PropertyMetadata(string.Empty, OnBoundPasswordChanged));
        /// <summary>
        /// Setting this to true hooks the box's PasswordChanged event; setting it back to false
        /// unhooks it.
        /// </summary>
        public static readonly DependencyProperty BindPassword = DependencyProperty.RegisterAttached("BindPassword", typeof(bool), typeof(PasswordBoxAssistant),
            new PropertyMetadata(false, OnBindPasswordChanged));
        /// <summary>
        /// Private guard flag, per box, that is true only while HandlePasswordChanged pushes the
        /// box text into BoundPassword.
        /// </summary>
        private static readonly DependencyProperty UpdatingPassword =
            DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool), typeof(PasswordBoxAssistant), new PropertyMetadata(false));
		
        /// <summary>
        /// Copies a new BoundPassword value into the box unless that value came from the box
        /// itself.
        /// </summary>
        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = d as PasswordBox;
			
            // only handle this event when the property is attached to a PasswordBox
            // and when the BindPassword attached property has been set to true
            if (box == null || !GetBindPassword(d))
            {
                return;
            }
			
            // temporarily remove the event handler from the password box
            box.PasswordChanged -= HandlePasswordChanged;

            var newPassword = (string)e.NewValue;
			
            // Writing Password while the change came from the box would reset the text and caret
            // during typing, so that write is skipped.
            if (!GetUpdatingPassword(box))
            {
                box.Password = newPassword;
            }

            // add the event handler back to the password box
            box.PasswordChanged += HandlePasswordChanged;
        }
		
        /// <summary>
        /// Only a change of value reaches here, so unhooking on the old true and hooking on the new
        /// true leaves at most one handler attached.
        /// </summary>
        private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            // when the BindPassword attached property is set on a PasswordBox,
            // start listening to its PasswordChanged event
			
            var box = dp as PasswordBox;
			
            if (box == null)
            {
                return;
            }
			
            bool wasBound = (bool)(e.OldValue);
            bool needToBind = (bool)(e.NewValue);
			
            if (wasBound)
            {
                box.PasswordChanged -= HandlePasswordChanged;
            }

            if (needToBind)
            {
                box.PasswordChanged += HandlePasswordChanged;
            }
        }
		
        /// <summary>
        /// The guard is set before SetBoundPassword because that call re-enters
        /// OnBoundPasswordChanged synchronously, which checks the flag.
        /// </summary>
        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = sender as PasswordBox;
			
            // set a flag to indicate that we're updating the password
            SetUpdatingPassword(box, true);
            // push the new password into the BoundPassword property
            SetBoundPassword(box, box.Password);
            SetUpdatingPassword(box, false);
        }

        public static void SetBindPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(BindPassword, value);
        }

        public static bool GetBindPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(BindPassword);
        }

        public static string GetBoundPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(BoundPassword);
        }

        public static void SetBoundPassword(DependencyObject dp, string value)
        {
            dp.SetValue(BoundPassword, value);
        }

        private static bool GetUpdatingPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(UpdatingPassword);
        }

        private static void SetUpdatingPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(UpdatingPassword, value);
        }
    }
	
}
