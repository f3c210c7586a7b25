/*
 * Displays one selectable update entry by name and gives access to the UpdateItem it wraps,
 * including that item's information address.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Talretec.Update.Control;

namespace Talretec.Update.Updater.Page
{
    /*************************************************************************
     * SelectCategoryItem
     * UpdateSelect Category Item
     ************************************************************************/
    public partial class SelectCategoryItem : UserControl
    {
        /// <summary>
        /// The wrapped entry. GetInfoUrl returns null while it is null.
        /// </summary>
        private UpdateItem m_productInfo = null;

        //text 조정 작업을 위해 생성
        public static DependencyProperty ItemTextProperty = DependencyProperty.Register("ItemText", typeof(string), typeof(SelectCategoryItem));
        /// <summary>
        /// Backed by the registered ItemText dependency property, so XAML can bind to it. The
        /// constructor sets it from the item's name.
        /// </summary>
        public string ItemText
        {
            get { return (string)this.GetValue(ItemTextProperty); }
            set { this.SetValue(ItemTextProperty, value); }
        }

        /// <summary>
        /// Reads and writes the same ItemTextProperty as ItemText, so both names always hold the
        /// same value.
        /// </summary>
        public string ItemText_ScreenReader
        {
            get { return (string)this.GetValue(ItemTextProperty); }
            set { this.SetValue(ItemTextProperty, value); }
        }

        public SelectCategoryItem(UpdateItem productInfo)
        {
            InitializeComponent();
            this.m_productInfo = productInfo;

            ItemText = productInfo.GetName();
        }

        public Uri GetInfoUrl()
        {
            if (m_productInfo != null)
            {
                return m_productInfo.GetUpdaetInfoUri();
            }
            return null;
        }

        public UpdateItem GetProductInfo()
        {
            return m_productInfo;
        }
    }
}
