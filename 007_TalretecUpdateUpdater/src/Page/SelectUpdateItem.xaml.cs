/*
 * Represents one update row in the selection list. It wraps an UpdateItem and exposes the update's
 * name, its old and new version, and a select flag as dependency properties. The constructor
 * copies those values from the update once, so later changes to the update do not reach the row.
 * The page reads GetInfoUrl when the row is selected and calls SetControlWidth to line up the
 * columns. ApplyExceptionUpdate writes the user's checkbox choice back into the update's Except
 * flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Talretec.Update.Control;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace Talretec.Update.Updater.Page
{
    /// <summary>
    /// SelectUpdateItem.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SelectUpdateItem : UserControl
    {
        public static DependencyProperty ItemTextProperty = DependencyProperty.Register
                            ("ItemText", typeof(string), typeof(SelectUpdateItem));

        public static DependencyProperty IsUpdateSelectProperty = DependencyProperty.Register
                            ("IsUpdateSelect", typeof(bool), typeof(SelectUpdateItem));

        public static DependencyProperty OldVersionProperty = DependencyProperty.Register
                            ("OldVersion", typeof(string), typeof(SelectUpdateItem));

        public static DependencyProperty NewVersionProperty = DependencyProperty.Register
                            ("NewVersion", typeof(string), typeof(SelectUpdateItem));

        /// <summary>
        /// Category row this update was listed under; used as the fallback source of the
        /// information URI.
        /// </summary>
        SelectCategoryItem m_categoryItem;
        UpdateItem m_productInfo;

        public enum ControlTypes
        {
            ProductName,
            OldVersion,
            NewVersion
        }

        public SelectUpdateItem(SelectCategoryItem categoryItem, UpdateItem productInfo)
        {
            this.InitializeComponent();

            m_categoryItem = categoryItem;
            m_productInfo = productInfo;

            ItemText = productInfo.GetName();
            // Rows start selected. The checkbox is disabled when the update does not allow a user
            // choice, but a new release re-enables it, so the new-release check must stay second
            // to take precedence.
            IsUpdateSelect = true; //default
            if (productInfo.IsEnableUserSelect() == false)
                IsUpdateCheckBox.IsEnabled = false;

            if (productInfo.IsNewRelease() == true)
                IsUpdateCheckBox.IsEnabled = true;

            OldVersion = productInfo.GetOldVersion();
            NewVersion = productInfo.GetNewVersion();
        }

        public string ItemText
        {
            get { return (string)GetValue(ItemTextProperty); }
            set 
            { 
                SetValue(ItemTextProperty, value); 
            }
        }

        /// <summary>
        /// Joins name, old version and new version with spaces: a name "Viewer" with versions 1.0
        /// and 1.1 reads "Viewer 1.0 1.1". The setter writes only ItemText.
        /// </summary>
        public string ItemText_ScreenReader
        {
            get 
            { 
                return string.Format("{0} {1} {2}",                                     
                                      (string)GetValue(ItemTextProperty),  
                                      (string)GetValue(OldVersionProperty), 
                                      (string)GetValue(NewVersionProperty));
            }
            set
            {
                SetValue(ItemTextProperty, value); 
            }
        }

        public bool IsUpdateSelect
        {
            get { return (bool)GetValue(IsUpdateSelectProperty); }
            set { SetValue(IsUpdateSelectProperty, value); }
        }

        public string OldVersion
        {
            get { return (string)GetValue(OldVersionProperty); }
            set { SetValue(OldVersionProperty, value); }
        }

        public string NewVersion
        {
            get { return (string)GetValue(NewVersionProperty); }
            set { SetValue(NewVersionProperty, value); }
        }

        public Uri GetInfoUrl()
        {
            Uri infoUrl = null;
            if (m_productInfo != null)
            {
                infoUrl = m_productInfo.GetUpdaetInfoUri();
            }

            // The update's own URI is preferred; when the update gives none, the category row's
            // URI is used instead.
            if (infoUrl == null)
            {
                infoUrl = m_categoryItem.GetInfoUrl();
            }
            return infoUrl;
        }

        /// <summary>
        /// Stores the inverse of the checkbox in the update's Except flag and returns true when the
        /// update is now excluded; with no update attached it returns false and changes nothing.
        /// </summary>
        public bool ApplyExceptionUpdate()
        {
            if (m_productInfo != null)
            {
                m_productInfo.Except = !IsUpdateSelect;

                return !IsUpdateSelect;
            }
            return false;
        }

        /// <summary>
        /// 리스트 뷰 내부 컨트롤 간의 너비를 맞추기위해 사용함.
        /// </summary>
        /// <param name="type">해당 타입의 컨트롤의 너비를 조절함</param>
        /// <param name="width">너비</param>
        public void SetControlWidth(ControlTypes type, double width)
        {
            // ProductName has no case here, so passing it leaves every width unchanged.
            switch (type)
            {
                case ControlTypes.OldVersion:
                    OldVersionText.Width = width;
                    break;

                case ControlTypes.NewVersion:
                    NewVersionText.Width = width;
                    break;
            }
        }
    }
}
