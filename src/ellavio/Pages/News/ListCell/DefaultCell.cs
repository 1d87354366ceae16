/*
 * A list cell that fills its source and time labels from a news list item each time its binding
 * context changes.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic.Utility;
using ellavio.Logic.Converter;
namespace ellavio.Pages.News.ListCell{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DefaultCell : ViewCell{
		public DefaultCell(){
			InitializeComponent();
			BindingContextChanged += DefaultCell_BindingContextChanged;
		}

		void DefaultCell_BindingContextChanged(object sender, EventArgs e){
			// A context of any other type makes this cast throw; a null context passes and is
			// skipped.
			ellavio.Model.View.NewsListItem model = (ellavio.Model.View.NewsListItem)BindingContext;
			if(model != null){
				source.Text = model.source;
				long time = model.retime;
				// The stored time is scaled by 1000 before formatting, so 1500 is passed as
				// 1500000.
				retime.Text =  TimeUtility.GetSeparateDate(time*1000);
			}
		}
	}
}
