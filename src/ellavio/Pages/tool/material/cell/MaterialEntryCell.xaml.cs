/*
 * Shows one material as an editable entry inside a list cell and reports edits to the enclosing
 * MaterialPage. On binding, the entry is tagged with the material's name and filled with its
 * value. Each text change toggles the clear button and sends a name-to-text pair to the page, so
 * clearing the text through the button also reports an empty value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic.Utility;

namespace ellavio.Pages.tool.material.cell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialEntryCell : ViewCell
    {
        public const string EntryInputTextChanged = "EntryInputTextChanged";

        public MaterialEntryCell()
        {
            InitializeComponent();
            BindingContextChanged += MaterialEntryCell_BindingContextChanged;

        }

        void MaterialEntryCell_BindingContextChanged(object sender, EventArgs e)
        {
            var detail = this.BindingContext as Model.Tool.Material;
            if (detail != null)
            {
                EntryInput.ClassId = detail.name;
                double d = 0;
                try
                {
                    // Numeric values are rounded to three decimals, so "2.34567" shows as "2.346";
                    // text that doesn't parse throws, and the catch below shows it unchanged.
                    d = Convert.ToDouble(detail.value);
                    d = Math.Round(d, 3);
                    EntryInput.Text = d.ToString();
                }
                catch
                {
                    this.EntryInput.Text = detail.value;
                }
            }

        }

        /// <summary>
        /// Assumes the tapped StackLayout sits in an AbsoluteLayout whose first child is the entry;
        /// emptying that entry fires Entry_TextChanged.
        /// </summary>
        void OnClearTapped(object sender, EventArgs args)
        {

            (((sender as StackLayout).Parent as AbsoluteLayout).Children.First() as Entry).Text = "";
        }


        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = (Entry)sender;
            string key = ((Entry)sender).ClassId;
            string str = ((Entry)sender).Text;
            // The clear button shows only while the entry is focused and not empty.
            if (entry.Text != null && entry.Text.Length > 0 && entry.IsFocused)
            {
                this.Clear.IsVisible = true;
            }
            else
            {
                this.Clear.IsVisible = false;
            }
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // Keyed by the ClassId set at binding, which is the material name.
            dict.Add(key, str);

            //获取是在第几页连接
            MaterialPage page = PageUtility.FindPage(this) as MaterialPage;
            if (page != null)
                page.EntryInputTextChanged(dict);
              
        }

        void onEntryFocused(object sender, FocusEventArgs e)
        {
            if (EntryInput.Text != null && EntryInput.Text.Length > 0)
            {
                this.Clear.IsVisible = true;
            }
        }
        void onEntryUnFocused(object sender, FocusEventArgs e)
        {
            this.Clear.IsVisible = false;
        }
    }
}
