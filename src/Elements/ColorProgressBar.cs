namespace Pelviria.Elements
{
	using Xamarin.Forms;
	
	public class ColorProgressBar : ProgressBar
	{
		/// <summary>
		/// The bar color property.
		/// </summary>
		public static BindableProperty BarColorProperty = 
			BindableProperty.Create<ColorProgressBar, Color>(p => p.BarColor, default(Color), BindingMode.OneWay);

		/// <summary>
		/// Gets or sets the color of the bar.
		/// </summary>
		/// <value>The color of the bar.</value>
		public Color BarColor
		{
			get 
			{ 
				return (Color)this.GetValue(BarColorProperty); 
			}
			set 
			{ 
				this.SetValue(BarColorProperty, value); 
			}
		}
	}
}
