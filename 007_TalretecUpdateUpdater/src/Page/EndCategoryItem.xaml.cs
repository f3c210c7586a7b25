/*
 * Category row on the completion page. It shows a name and keeps an info link, both taken from the
 * update or install item passed to the constructor. Each EndUpdateItem row holds a reference to
 * its category and falls back to this link through GetInfoUrl.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Talretec.Update.Updater.Page
{
    /// <summary>
    /// Complete the update in the category item to view the List Item.
    /// category name viable.
    /// </summary>
    public partial class EndCategoryItem : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Null when the source object matched neither type, or when the item's getter returned
        /// null.
        /// </summary>
        private System.Uri m_updateInfo;

        public static readonly System.Windows.DependencyProperty ItemTextProperty
            = System.Windows.DependencyProperty.Register("ItemText", typeof(String), typeof(EndCategoryItem));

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
        /// Reads and writes the same ItemText property, so both names always hold the same text.
        /// </summary>
        public string ItemText_ScreenReader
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
        /// obj must not be null, since GetType is called on it. The match is on exact type, so a
        /// subclass of UpdateItem or InstallItem leaves the row with no text and no link.
        /// </summary>
        public EndCategoryItem(System.Object obj)
        {
            InitializeComponent();

            if (obj.GetType() == typeof(Talretec.Update.Control.UpdateItem))
            {
                Talretec.Update.Control.UpdateItem item = obj as Talretec.Update.Control.UpdateItem;

                m_updateInfo = item.GetUpdaetInfoUri();
                this.ItemText = item.GetName();
            }
            else if (obj.GetType() == typeof(Talretec.Update.Control.InstallItem))
            {
                Talretec.Update.Control.InstallItem item = obj as Talretec.Update.Control.InstallItem;

                m_updateInfo = item.GetUpdateInfoUri();
                this.ItemText = item.GetPackageName();
            }
        }

        public System.Uri GetInfoUrl()
        {
            if (m_updateInfo != null)
            {
                return m_updateInfo;
            }
            return null;
        }
    }
}
