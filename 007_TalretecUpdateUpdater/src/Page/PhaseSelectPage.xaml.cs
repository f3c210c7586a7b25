/*
 * Fills a list view with category rows and their update rows, lines up the version columns, and
 * shows an information page for whichever row is selected. Callers add a category with
 * AddCategoryItem and pass the returned row to AddUpdateItem for each of its updates, so the flat
 * list keeps every update right after its category. ArrayControl then sizes the columns and
 * SelectItem picks the first row. Selecting a row asks the embedded browser to load that row's
 * information URI. When it loads, the URI is kept in InformationLink, which the hyperlink handler
 * later uses to build the address it opens.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Talretec.Update.Control;
using System.Diagnostics;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using Talretec.Update.Updater.Page.Web;

namespace Talretec.Update.Updater.Page
{
    /// <summary>
    /// PhaseSelectPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PhaseSelectPage : UserControl
    {
        /// <summary>
        /// Last information URI the browser accepted; it stays null until a selection loads, and
        /// both hyperlinks do nothing while it is null.
        /// </summary>
        Uri InformationLink;

        public PhaseSelectPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Update select item event create
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public SelectCategoryItem AddCategoryItem(object obj)
        {
            // Exact type match: a subclass of UpdateItem, or any other object, adds no row and
            // returns null.
            if (obj.GetType() == typeof(UpdateItem))
            {
                UpdateItem productInfo = obj as UpdateItem;
                SelectCategoryItem item = new SelectCategoryItem(productInfo);
                UpdateProduct.Items.Add(item);
                return item;
            }

            return null;
        }

        public void AddUpdateItem(SelectCategoryItem categoryItem, object obj)
        {
            if (categoryItem == null || obj == null)
            {
                return;
            }

            if (obj.GetType() == typeof(UpdateItem))
            {
                UpdateItem productInfo = obj as UpdateItem;
                // Updates that report they should not be shown are skipped silently, so the list
                // can hold fewer update rows than the caller passed in.
                if (productInfo.IsShow() == false)
                {
                    return;
                }
                // The row is appended after whatever was added last, so it only sits under its
                // category if it is added before the next category.
                SelectUpdateItem item = new SelectUpdateItem(categoryItem, productInfo);

                item.Focusable = true;

                UpdateProduct.Items.Add(item);
            }
        }

        public void SelectItem()
        {
            // Setting the selection raises UpdateProduct_SelectionChanged, so the first row's
            // information page starts loading here; an empty list leaves nothing selected.
            if (UpdateProduct.Items.Count >= 1)
                UpdateProduct.SelectedItem = UpdateProduct.Items[0];
        }

        // Define an OnApplyTemplate method which is executed on the visual tree is instantiated
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        /// <summary>
        /// 컨트롤 배열
        /// </summary>
        public void ArrayControl()
        {
            //////////////////////////////////////////////////////////////
            // Info 컨트롤 크기 조정

            // 버전 컨트롤은 내부 텍스트에 맞게 크기를 맞춘다.
            InfoColumnOldVer_Text.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            // Measuring with an unbounded size yields the text's natural width, which is then
            // fixed as the control's width so each header column fits its content.
            InfoColumnOldVer_Text.Width = InfoColumnOldVer_Text.DesiredSize.Width;

            InfoColumnOldVer.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            InfoColumnOldVer.Width = InfoColumnOldVer.DesiredSize.Width;

            InfoColumnNewVer_Text.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            InfoColumnNewVer_Text.Width = InfoColumnNewVer_Text.DesiredSize.Width;

            InfoColumnNewVer.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            InfoColumnNewVer.Width = InfoColumnNewVer.DesiredSize.Width;


            /////////////////////////////////////////////////////////////
            // Update product list 컨트롤 크기 조정

            foreach (object arrayObject in UpdateProduct.Items)
            {
                // Only update rows get widths; category rows fail the exact type check and keep
                // their own layout.
                if (arrayObject.GetType() == typeof(SelectUpdateItem))
                {
                    SelectUpdateItem detailItem = arrayObject as SelectUpdateItem;

                    // 이전버전과 새버전 컨트롤의 너비를 맞춘다.
                    detailItem.SetControlWidth(SelectUpdateItem.ControlTypes.OldVersion, InfoColumnOldVer.Width);
                    // The new-version cell is 15 units narrower than its header: a header measured
                    // at 80 gives the row's text a width of 65.
                    detailItem.SetControlWidth(SelectUpdateItem.ControlTypes.NewVersion, InfoColumnNewVer.Width - 15);
                }
            }
        }

        private void UpdateProduct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView uiObject;
            uiObject = sender as ListView;
            Object uiItem = uiObject.SelectedItem;
            // A cleared selection does nothing, leaving the browser on the last page.
            if (uiItem == null)
                return;

            Uri infolink = null;

            if (uiItem.GetType() == typeof(SelectCategoryItem))
            {
                SelectCategoryItem item = uiItem as SelectCategoryItem;
                infolink = item.GetInfoUrl();
            }

            else if (uiItem.GetType() == typeof(SelectUpdateItem))
            {
                SelectUpdateItem item = uiItem as SelectUpdateItem;
                infolink = item.GetInfoUrl();
            }

            // Initialize returns false for a null or unreachable URI; InformationLink then keeps
            // its previous value and the browser is not made visible here.
            if (browser.Initialize(infolink) == true)
            {
                InformationLink = infolink;
                browser.Visible();
            }
            
        }

        public void HideWebBrowser()
        {
            browser.Hide();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink link = sender as Hyperlink;
            string connectUrl = string.Empty;
            if (link != null && InformationLink != null)
            {
                if (link.Name == "UpdateInformationHyperLink")
                {
                    if (InformationLink.AbsoluteUri != null)
                    {
                        connectUrl = InformationLink.AbsoluteUri;
                        // A link ending in /index.html becomes the same path ending in a slash,
                        // and the fixed details page name is then appended; a link without
                        // /index.html gets the name appended directly.
                        connectUrl = connectUrl.Replace("/index.html", "/");
                        connectUrl = connectUrl + "details/HOfficeNEO_update.htm";

                        UpdateLog.WriteLog(true, "UpdateInformationHyperLink : ConnectUrl: " + connectUrl, UpdateServerResult.OK);
                    }
                }
                else if (link.Name == "NoticeHyperLink")
                {
                    // The notice address comes from the server information held by the update
                    // core, not from InformationLink, though the outer check still requires
                    // InformationLink to be set.
                    connectUrl = UpdateCore.GetInstance().GetServer().GetInformation().GetSelectNoticeUrl();
                    UpdateLog.WriteLog(true, "NoticeHyperLink : ConnectUrl: " + connectUrl, UpdateServerResult.OK);
                }
                else
                    return;
            }
            else
                return;


            // Nothing is launched when no address was produced; Process.Start with a URL hands it
            // to the system's default handler.
            if (connectUrl != null && connectUrl != "")
            {
                UpdateLog.WriteLog(true, "Process.Start : ConnectUrl: " + connectUrl, UpdateServerResult.OK);
                Process.Start(connectUrl);
            }
        }
    }
}
