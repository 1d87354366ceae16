/*
 * Fills a list cell from a DynamicInfo each time its binding context changes, showing avatar,
 * name, time and a preview of the dynamic: its first image, or else up to ten characters of text.
 */
using System;
using ellavio.Model.Dynamic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ellavio.Pages.Dynamic.Listcell
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InteractMsgCell : ViewCell
	{
		public InteractMsgCell()
		{
			InitializeComponent();

			BindingContextChanged += InteractMsgCell_BindingContextChanged;
		}

		private void InteractMsgCell_BindingContextChanged(object sender, EventArgs e)
		{
			var item = (DynamicInfo)BindingContext;
			if (item == null)
				return;

			var dynamicinfo = item.dynamic;
			if (item.img != null)
			{
				// Only the first comma-separated entry is shown, so "a.png,b.png" displays a.png.
				touximg.Source = item.img.Split(',')[0];
			}
			else
			{
				// sex 1 picks the male default; any other value picks the female one.
				touximg.Source = item.sex == 1 ? "man_white.png" : "woman_white.png";
			}


			if (dynamicinfo.imgs.Length > 0)
			{
				ContentImg.Source = dynamicinfo.imgs.Split(',')[0];
				ContentImg.IsVisible = true;
				ContentLabel.IsVisible = false;
			}
			else
			{
				ContentImg.IsVisible = false;
				// Text of 15 characters shows its first 10; this check keeps Substring from
				// throwing on shorter text.
				if (dynamicinfo.content.Length > 10)
				{
					ContentLabel.Text = dynamicinfo.content.Substring(0, 10);
				}
				else
				{
					ContentLabel.Text = dynamicinfo.content;
				}
			}
			nameLabel.Text = item.name;
			timeLabel.Text = item.createtime;
		}
	}
}
