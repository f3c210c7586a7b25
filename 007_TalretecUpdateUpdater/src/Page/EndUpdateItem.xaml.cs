/*
 * Product row on the completion page that shows a name and a new version, built from an UpdateItem
 * or a Product. Each row remembers its EndCategoryItem. GetInfoUrl returns the row's own info Uri
 * or, when that is missing, the category's Uri. ItemText_ScreenReader joins the name and version
 * into one string.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace Talretec.Update.Updater.Page
{
    /// <summary>
    /// Complete the update to the update item to view the item list.
    /// project name and version display the list.
    /// </summary>
    public partial class EndUpdateItem : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Set only when obj matches one of the two types. Otherwise it stays null and GetInfoUrl
        /// has no fallback.
        /// </summary>
        private EndCategoryItem m_categoryItem;
        private System.Uri m_updateInfo;

        public static readonly System.Windows.DependencyProperty ItemTextProperty
            = System.Windows.DependencyProperty.Register("ItemText", typeof(String), typeof(EndUpdateItem));

        public string ItemText
        {
            get
            {
                return (string)GetValue(ItemTextProperty);
            }
            set
            {
                this.SetValue(ItemTextProperty, value);
            }
        }

        /// <summary>
        /// The getter joins name and version with a space: name "Viewer" and version "2.1" give
        /// "Viewer 2.1". A null version gives "Viewer " because string concatenation treats null as
        /// empty. The setter changes only the name.
        /// </summary>
        public string ItemText_ScreenReader
        {
            get
            {
                return (string)GetValue(ItemTextProperty) + " " + (string)GetValue(NewVersionProperty);
            }
            set
            {
                this.SetValue(ItemTextProperty, value);
            }
        }

        public static readonly System.Windows.DependencyProperty NewVersionProperty
            = System.Windows.DependencyProperty.Register("NewVersion", typeof(String), typeof(EndUpdateItem));

        public string NewVersion
        {
            get
            {
                return (string)GetValue(NewVersionProperty);
            }
            set
            {
                this.SetValue(NewVersionProperty, value);
            }
        }

        /// <summary>
        /// The type checks are exact, as in EndCategoryItem. obj must not be null, and any other
        /// type leaves the text, version, link and category unset.
        /// </summary>
        public EndUpdateItem(EndCategoryItem categoryItem, System.Object obj)
        {
            InitializeComponent();

            if (obj.GetType() == typeof(Talretec.Update.Control.UpdateItem))
            {
                Talretec.Update.Control.UpdateItem item = obj as Talretec.Update.Control.UpdateItem;

                m_categoryItem = categoryItem;

                m_updateInfo = item.GetUpdaetInfoUri();
                this.ItemText = item.GetName();
                this.NewVersion = item.GetNewVersion();
            }
            else if (obj.GetType() == typeof(Talretec.Update.Control.Product))
            {
                Talretec.Update.Control.Product item = obj as Talretec.Update.Control.Product;

                m_categoryItem = categoryItem;

                m_updateInfo = item.GetUpdateInfoUri();
                this.ItemText = item.GetProductName();
                this.NewVersion = item.GetNewVersion();
            }
        }

        /// <summary>
        /// Returns the row's own Uri first, then the category's. The result is null only when both
        /// are missing or no category was stored.
        /// </summary>
        public System.Uri GetInfoUrl()
        {
            System.Uri uri = null;
            if (m_updateInfo != null)
            {
                uri = m_updateInfo;
            }

            if ( ( uri == null ) && ( m_categoryItem != null ) )
            {
                // update info url 이 없는 경우 카테고리의 url 을 출력한다.
                uri = m_categoryItem.GetInfoUrl();
            }
            
            return uri;
        }
    }
}
