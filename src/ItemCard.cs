/*
 * Lays out one list row as a themed Grid whose structure depends on a mode string: "Landscape"
 * gives twelve equal columns and any other value gives seven, both over six equal rows plus a thin
 * seventh row for a separator. Setup builds those definitions and then calls AddChildren with only
 * the mode, which leaves just the separator. To fill the card, AddChildren must be called again
 * with the views, and because it clears the grid first, each call replaces the previous content.
 * It places every non-null view at fixed cell spans and drops expiration, lot and serial labels
 * whose text has too few space-separated parts.
 */
using System;
using Xamarin.Forms;
using Pelviria.Elements;

namespace Pelviria
{
    class ItemCard : Grid
    {
        /// <summary>
        /// When true, AddChildren places the quantity label at the span given by left, right, top
        /// and bottom instead of its default cells, in both modes. These follow Grid.Children.Add
        /// order, with start-inclusive and end-exclusive indices, so right must exceed left and
        /// bottom must exceed top, which the zero defaults don't. Set them before calling
        /// AddChildren.
        /// </summary>
        public bool childLocationOverride = false;
        public int left = 0;
        public int right = 0;
        public int top = 0;
        public int bottom = 0;

        public ItemCard()
        {
            // The first color applies under the light app theme and the second under the dark one,
            // so the card follows theme changes without extra code.
            this.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.GridCellBackground, ZenColor.GridCellBackgroundDark);
            HorizontalOptions = LayoutOptions.Fill;
            Padding = new Thickness(0, 5, 0, 0);
            // The fixed height is shared by the rows defined in Setup. With 5 taken by top padding
            // and spacing ignored, 115 / 6.25 stars gives about 18.4 per content row and 4.6 for
            // the separator row.
            HeightRequest = 120;
            ColumnSpacing = 0;
            RowSpacing = -1; // eliminate any spacing
        }

        public void Setup(string mode)
        {
            // The comparison is exact and case-sensitive, so null, "landscape" or any other string
            // falls through to the portrait layout.
            if(mode == "Landscape")
            {
                // create landscape mode layout
                this.ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    };
                // Rows 0 to 5 hold content and the 0.25-star row 6 exists only for the separator
                // that AddChildren adds last.
                this.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) },
                    
                };
            }
            else
            {
                // create portrait mode layout
                this.ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    };
                this.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) },
                    
                };
            }

            // set children
            AddChildren(mode);
        }

        /// <summary>
        /// Each view argument is optional and skipped when null. The method sets margins, fonts,
        /// scale and truncation on the passed objects themselves, so those changes stay on them
        /// even when a label is later removed for lacking data. Spans are given as column start,
        /// column end, row start and row end, with both ends exclusive.
        /// </summary>
        public void AddChildren(string mode, Xamarin.Forms.Image target = null, DataListCellLabel locationLabel = null, DataListCellLabel qtyLabel = null, DataListCellLabel skuLabel = null,
            DataListCellLabel descriptionLabel = null, StackLayout imageView = null, DataListCellLabel expirationLabel = null, DataListCellLabel lotLabel = null, DataListCellLabel serialLabel = null)
        {
            // clear children
            this.Children.Clear();

            // set children within layout
            if (mode == "Landscape")
            {
                // set action button
                if (target != null)
                {
                    // Shrinking the action button lets it sit in the top-left cell, which the
                    // location label also starts from.
                    target.Scale = 0.6;
                    this.Children.Add(target, 0, 1, 0, 1);
                }

                // set location label
                if(locationLabel != null)
                {
                    // The location label spans from column 0 like the button, so this left margin
                    // offsets its text from column 0's left edge; truncation keeps it on the
                    // single top row.
                    locationLabel.Margin = new Thickness(50, 0, 0, 0);
                    locationLabel.LineBreakMode = LineBreakMode.TailTruncation;
                    this.Children.Add(locationLabel, 0, 7, 0, 1);
                }

                // set qty label
                if (qtyLabel != null)
                {
                    qtyLabel.FontSize = 20;

                    // make sure the child locations column will fit qty
                    if (childLocationOverride)
                    {
                        // Uses the caller-supplied span, for example left 8, right 12, top 0,
                        // bottom 1, to give the quantity more columns than the default.
                        this.Children.Add(qtyLabel, left, right, top, bottom);
                    }
                    else
                    {
                        // Columns 9 and 10 of the twelve, on the top row beside the location
                        // label, which ends at column 6.
                        this.Children.Add(qtyLabel, 9, 11, 0, 1);
                    }
                }

                // set image
                if(imageView != null)
                {
                    // The image covers columns 0 to 2 and rows 1 to 5. Its negative left padding
                    // moves its content left within that area.
                    imageView.Padding = new Thickness(-75, 5, 0, 0);
                    this.Children.Add(imageView, 0, 3, 1, 6);
                }

                // set sku label
                if(skuLabel != null)
                {
                    skuLabel.FontSize = 20;
                    // The SKU starts at column 3, and the negative margin pulls it 68 units left
                    // toward the image so it sits close to the picture.
                    skuLabel.Margin = new Thickness(-68, 0, 0, 0);
                    this.Children.Add(skuLabel, 3, 11, 1, 2);
                }

                // set description label
                if(descriptionLabel != null)
                {
                    descriptionLabel.Margin = new Thickness(-68, 0, 0, 3);
                    // Rows 2 to 4 give the description three of the six content rows, above the
                    // detail row 5.
                    this.Children.Add(descriptionLabel, 3, 11, 2, 5);
                }

                // set expiration label
                if(expirationLabel != null)
                {
                    expirationLabel.Margin = new Thickness(25, 0, 0, 0);
                    expirationLabel.FontSize = 14;
                    // The expiration label is added before lot and serial so the next check can
                    // tell whether it stayed, which decides where they go.
                    this.Children.Add(expirationLabel, 0, 3, 5, 6);

                    // show label if there is data
                    if (expirationLabel.Text == null || expirationLabel.Text.Split(" ").Length < 2)
                    {
                        // Text without a space splits into one part, e.g. "A" gives 1 and is
                        // removed, while "A B" gives 2 and stays; null text is removed too.
                        Children.Remove(expirationLabel);
                    }

                    // set lot label
                    if(lotLabel != null)
                    {
                        // IndexOf returns -1 once the expiration label has been removed above, so
                        // the lot label can take the whole detail row from column 0.
                        if(Children.IndexOf(expirationLabel) == -1)
                        {
                            lotLabel.Margin = new Thickness(25, 0, 0, 0);
                            this.Children.Add(lotLabel, 0, 11, 5, 6);
                        }
                        else
                        {
                            // Expiration is shown in columns 0 to 2, so lot starts at column 3
                            // beside it. Serial uses the same cells, so both share them when both
                            // are kept.
                            this.Children.Add(lotLabel, 3, 11, 5, 6);
                        }

                        // show label if there is data
                        if (lotLabel.Text == null || lotLabel.Text.Split(" ").Length < 3)
                        {
                            Children.Remove(lotLabel);
                        }
                    }

                    // set serial label
                    if (serialLabel != null)
                    {
                        if (Children.IndexOf(expirationLabel) == -1)
                        {
                            serialLabel.Margin = new Thickness(25, 0, 0, 0);
                            this.Children.Add(serialLabel, 0, 11, 5, 6);
                        }
                        else
                        {
                            this.Children.Add(serialLabel, 3, 11, 5, 6);
                        }

                        // show label if there is data
                        if (serialLabel.Text == null || serialLabel.Text.Split(" ").Length < 2)
                        {
                            Children.Remove(serialLabel);
                        }
                    }
                }

                // if expiration label is not available set lot and serial together
                if(expirationLabel == null)
                {
                    // set lot label
                    if (lotLabel != null)
                    {
                        // With no expiration view at all, lot and serial both start at column 0 on
                        // row 5 and span columns 0 to 7.
                        lotLabel.Margin = new Thickness(25, 0, 0, 0);
                        this.Children.Add(lotLabel, 0, 8, 5, 6);

                        // show label if there is data
                        if(lotLabel.Text == null || lotLabel.Text.Split(" ").Length < 3)
                        {
                            Children.Remove(lotLabel);

                        }
                    }

                    // set serial label
                    if (serialLabel != null)
                    {
                        serialLabel.Margin = new Thickness(25, 0, 0, 0);
                        this.Children.Add(serialLabel, 0, 8, 5, 6);

                        // show label if there is data
                        if(serialLabel.Text == null || serialLabel.Text.Split(" ").Length < 2)
                        {
                            Children.Remove(serialLabel);
                        }
                    }
                }
            }
            else
            {
                // set action button
                if (target != null)
                {
                    // The portrait button is scaled slightly smaller than the landscape one to fit
                    // the narrower columns.
                    target.Scale = 0.55;
                    this.Children.Add(target, 0, 1, 0, 1);
                }

                // set location label
                if (locationLabel != null)
                {
                    locationLabel.Margin = new Thickness(40, 0, 0, 0);
                    locationLabel.LineBreakMode = LineBreakMode.TailTruncation;
                    // The location label spans columns 0 to 4 and leaves columns 5 onward for the
                    // quantity.
                    this.Children.Add(locationLabel, 0, 5, 0, 1);
                }

                // set qty label
                if (qtyLabel != null)
                {
                    qtyLabel.FontSize = 15;

                    // make sure the child locations column will fit qty
                    if (childLocationOverride)
                    {
                        this.Children.Add(qtyLabel, left, right, top, bottom);
                    }
                    else
                    {
                        // Default quantity cells are columns 6 and 7 on the top row.
                        this.Children.Add(qtyLabel, 6, 8, 0, 1);
                    }
                }

                // set image
                if (imageView != null)
                {
                    imageView.Padding = new Thickness(-35, 5, 0, 0);
                    this.Children.Add(imageView, 0, 3, 1, 6);
                }

                // set sku label
                if (skuLabel != null)
                {
                    skuLabel.FontSize = 15;
                    // The negative left margin pulls the SKU toward the image like in landscape;
                    // the small negative right margin lets it extend slightly past column 7.
                    skuLabel.Margin = new Thickness(-30, 0, -2, 0);
                    this.Children.Add(skuLabel, 3, 8, 1, 2);
                }

                // set description label
                if (descriptionLabel != null)
                {
                    descriptionLabel.Margin = new Thickness(-28, 0, 0, 0);
                    // The portrait description ends one column before the SKU, at column 6, and
                    // covers rows 2 to 4.
                    this.Children.Add(descriptionLabel, 3, 7, 2, 5);
                }
                
                // set expiration label
                if(expirationLabel != null)
                {
                    expirationLabel.Margin = new Thickness(15, 0, 0, 0);
                    // One line with tail truncation keeps the expiration text in columns 0 to 3 so
                    // lot or serial can sit to its right.
                    expirationLabel.MaxLines = 1;
                    expirationLabel.LineBreakMode = LineBreakMode.TailTruncation;
                    this.Children.Add(expirationLabel, 0, 4, 5, 6);

                    // show label if there is data
                    if (expirationLabel.Text == null || expirationLabel.Text.Split(" ").Length < 2)
                    {
                        Children.Remove(expirationLabel);
                    }

                    // set lot label
                    if (lotLabel != null)
                    {
                        // When expiration was dropped for lacking data, lot takes the row from
                        // column 0 with the same left inset expiration would have had.
                        if(Children.IndexOf(expirationLabel) == -1)
                        {
                            lotLabel.Margin = new Thickness(15, 0, 0, 0);
                            this.Children.Add(lotLabel, 0, 8, 5, 6);
                        }
                        else
                        {
                            lotLabel.LineBreakMode = LineBreakMode.TailTruncation;
                            lotLabel.MaxLines = 1;
                            // Beside a kept expiration label, lot starts at column 5 and is
                            // limited to one truncated line.
                            this.Children.Add(lotLabel, 5, 9, 5, 6);
                        }

                        // show label if there is data
                        if (lotLabel.Text == null || lotLabel.Text.Split(" ").Length < 3)
                        {
                            Children.Remove(lotLabel);
                        }
                    }

                    // Serial follows the same placement and truncation rules as lot, and occupies
                    // the same cells as lot.
                    if (serialLabel != null)
                    {
                        if (Children.IndexOf(expirationLabel) == -1)
                        {
                            serialLabel.Margin = new Thickness(15, 0, 0, 0);
                            this.Children.Add(serialLabel, 0, 8, 5, 6);
                        }
                        else
                        {
                            serialLabel.LineBreakMode = LineBreakMode.TailTruncation;
                            serialLabel.MaxLines = 1;
                            this.Children.Add(serialLabel, 5, 9, 5, 6);
                        }

                        // show label if there is data
                        if (serialLabel.Text == null || serialLabel.Text.Split(" ").Length < 2)
                        {
                            Children.Remove(serialLabel);
                        }
                    }
                }

                // if expiration label is not available set lot and serial together
                if (expirationLabel == null)
                {
                    // Without any expiration view, lot and serial start at column 0 with a 15
                    // inset and span columns 0 to 7.
                    if (lotLabel != null)
                    {
                        lotLabel.Margin = new Thickness(15, 0, 0, 0);
                        this.Children.Add(lotLabel, 0, 8, 5, 6);

                        // show label if there is data
                        if (lotLabel.Text == null || lotLabel.Text.Split(" ").Length < 3)
                        {
                            Children.Remove(lotLabel);
                        }
                    }

                    if (serialLabel != null)
                    {
                        serialLabel.Margin = new Thickness(15, 0, 0, 0);
                        this.Children.Add(serialLabel, 0, 8, 5, 6);

                        // show label if there is data
                        if (serialLabel.Text == null || serialLabel.Text.Split(" ").Length < 2)
                        {
                            Children.Remove(serialLabel);
                        }
                    }
                }
            }

            // add separator
            BoxView boxView = new BoxView
            {
                HeightRequest = 0.05
            };
            // In the light theme the separator gets ListSeperatorDark and in the dark theme
            // ListSeperator. Its 0.05 height request keeps it a thin line in row 6.
            boxView.SetAppThemeColor(
                VisualElement.BackgroundColorProperty,
                ZenColor.ListSeperatorDark,
                ZenColor.ListSeperator
            );

            // add to grid
            if (mode == "Landscape")
            {
                // Spanning columns 0 to 11 draws the separator across the full width of the
                // landscape card.
                this.Children.Add(boxView, 0, 12, 6, 7);
            }
            else
            {
                // The portrait separator spans columns 0 to 8, the same range the widest portrait
                // detail labels reach.
                this.Children.Add(boxView, 0, 9, 6, 7);
            }
        }
    }
}
