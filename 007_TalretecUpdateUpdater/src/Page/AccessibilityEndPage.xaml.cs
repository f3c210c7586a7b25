/*
 * Builds the flat list on the final update page and shows details for the selected row. Callers
 * add a category row with AddCategoryItem, then pass the returned row to AddUpdateItem for each
 * child. Each child is appended to the same list, so the order on screen follows the order of the
 * calls. Selecting a row loads that row's information address into the embedded browser and stores
 * it in InformationLink, which both hyperlinks then need before they open anything.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Automation.Peers;
using System.Windows.Automation;
using Talretec.Update.Control;

namespace Talretec.Update.Updater.Page
{
    /*************************************************************************
     * PhaseEndPage
     * UI Page
     ************************************************************************/
    public partial class PhaseEndPage : UserControl
    {
        /// <summary>
        /// Address of the last page the browser accepted. It stays null until a selection loads
        /// successfully, and while it is null both hyperlinks do nothing.
        /// </summary>
        private Uri InformationLink;

        public PhaseEndPage()
        {
            InitializeComponent();
        }

        public EndCategoryItem AddCategoryItem(object obj)
        {
            // Matching uses the exact runtime type. A subclass of UpdateItem or InstallItem
            // therefore falls through, and the method returns null without adding a row.
            if (obj.GetType() == typeof(UpdateItem))
            {
                UpdateItem updateInfo = obj as UpdateItem;
                EndCategoryItem uiItem = new EndCategoryItem(updateInfo);
                UpdateEndProduct.Items.Add(uiItem);
                return uiItem;
            }
            else if (obj.GetType() == typeof(InstallItem))
            {
                InstallItem updateInfo = obj as InstallItem;
                EndCategoryItem uiItem = new EndCategoryItem(updateInfo);
                UpdateEndProduct.Items.Add(uiItem);
                return uiItem;
            }
            return null;
        }

        /// <summary>
        /// Null inputs, hidden entries and UpdateItem entries flagged Except are skipped silently,
        /// so the caller gets no sign of whether a row was added.
        /// </summary>
        public void AddUpdateItem(EndCategoryItem categoryItem, object obj)
        {
            if (categoryItem == null || obj == null)
            {
                return;
            }

            if (obj.GetType() == typeof(UpdateItem))
            {
                UpdateItem item = obj as UpdateItem;
                if (item.IsShow() == false)
                {
                    return;
                }
                if (item.Except == true)
                {
                    return;
                }

                EndUpdateItem uiItem = new EndUpdateItem(categoryItem, item);
                UpdateEndProduct.Items.Add(uiItem);
            }

            if (obj.GetType() == typeof(Product))
            {
                Product item = obj as Product;
                if (item.isShow() == false)
                {
                    return;
                }

                EndUpdateItem uiItem = new EndUpdateItem(categoryItem, item);
                UpdateEndProduct.Items.Add(uiItem);
            }
        }

        /// <summary>
        /// Only EndCategoryItem and EndUpdateItem rows supply an address; any other selected type
        /// leaves url null when it reaches the browser. InformationLink changes only when
        /// browser.Initialize reports success, so a failed load keeps the previous address.
        /// </summary>
        private void UpdateEndProduct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Uri url = null;

            ListView list = sender as ListView;

            object item = list.SelectedItem;
            if (item == null)
            {
                return;
            }

            if (item.GetType() == typeof(EndCategoryItem))
            {
                EndCategoryItem categoryItem = item as EndCategoryItem;
                url = categoryItem.GetInfoUrl();
            }
            else if (item.GetType() == typeof(EndUpdateItem))
            {
                EndUpdateItem updateItem = item as EndUpdateItem;
                url = updateItem.GetInfoUrl();
            }

            if (browser.Initialize(url))
            {
                InformationLink = url;
                browser.Visible();
            }
        }

        public void SelectItem()
        {
            // Setting the selection raises UpdateEndProduct_SelectionChanged, which loads the
            // first row's page. An empty list leaves both the selection and the browser unchanged.
            if (UpdateEndProduct.Items.Count >= 1)
            {
                UpdateEndProduct.SelectedItem = UpdateEndProduct.Items[0];
            }
        }

        public void WebBrowserVisible()
        {
            browser.Visible();
        }

        public void WebBrowserHide()
        {
            browser.Hide();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink linkButton = sender as Hyperlink;

            string ConnectUrl = string.Empty;

            // Both links need a page to have been loaded first. A null InformationLink returns
            // here even for the notice link, whose address does not come from it.
            if (linkButton != null && InformationLink != null)
            {
                if (linkButton.Name == "UpdateInformationHyperLink")
                {
                    if (InformationLink.AbsoluteUri != null)
                    {
                        ConnectUrl = InformationLink.AbsoluteUri;
                        // The details page lies beside the loaded index page: the index file name
                        // is cut back to its folder, and a fixed relative path is appended to it.
                        string url = ConnectUrl.Replace("/index.html", "/");
                        ConnectUrl = url + "details/HOfficeNEO_update.htm";
                        UpdateLog.WriteLog(true, "UpdateInformationHyperLink : ConnectUrl: " + ConnectUrl);
                    }
                }
                else if (linkButton.Name == "NoticeHyperLink")
                {
                    ConnectUrl = UpdateCore.GetInstance().GetServer().GetInformation().GetEndNoticeUrl();
                    UpdateLog.WriteLog(true, "NoticeHyperLink : ConnectUrl: " + ConnectUrl);
                }
                else
                {
                    return;
                }
            }
            else
            {
                return;
            }

            // An empty address, for example an empty notice address from the server, opens
            // nothing.
            if (ConnectUrl != null && ConnectUrl != "")
            {
                UpdateLog.WriteLog(true, "Process.Start : ConnectUrl: " + ConnectUrl);
                System.Diagnostics.Process.Start(ConnectUrl);
            }
        }
    }
}
