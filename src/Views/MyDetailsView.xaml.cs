/*
 * Builds, entirely in code, a read-only profile page for one employee, with every displayed value
 * taken from data bindings by property name. The constructor first makes a header row with a
 * circular photo and name, position, company and manager lines. It then nests that header and two
 * white card grids (personal and contact details) in a scroll view inside a pull-to-refresh
 * layout, and sets that layout as the page content. No binding context is set in the shown code,
 * so every path such as "FirstName" or "Faxnumber" resolves only against whatever object is
 * assigned as the binding context later, matched exactly including letter case.
 */
using Xamarin.Forms;
namespace MivoTro.Views
{
    /// <summary>
    /// Derives from BasePage and adds no members beyond the constructor and the refresh layout
    /// field, so all its behaviour comes from the layout and bindings set up at construction.
    /// </summary>
    public class MyDetailsView : BasePage
    {

        /// <summary>
        /// Holds the outermost layout built in the constructor; it is assigned once there and
        /// becomes the page content, and nothing else in the shown code reads it.
        /// </summary>
        Controls.PullToRefreshLayout uxRefreshLayout;

        /// <summary>
        /// Builds the header first, because the refresh layout's inner stack takes it as its first
        /// child, then assigns the finished tree to Content as the last step.
        /// </summary>
        public MyDetailsView()
        {

            // A horizontal row: the 90 by 90 photo on the left and a vertically centred text
            // column on the right with zero spacing. Each text line binds its Text and its
            // visibility to the same property through a StringNullOrEmptyConverter, so a line's
            // visibility follows the same value it displays.
            StackLayout headerCtn = new StackLayout()
            {
            Padding = new Thickness (15, 10, 15, 10),
            VerticalOptions = LayoutOptions.Center,
            Orientation = StackOrientation.Horizontal,
            Children =
            {
            new Controls.ImageCircle {
            // The People icon is assigned before the Source binding is attached; once the binding
            // context supplies EmployeePhoto, the bound value takes the place of this icon.
            HeightRequest = 90,
            WidthRequest = 90,
            Aspect = Aspect.AspectFill,
            Source = Controls.ApolloStyle.ApolloImages.IconPeople,
            BorderWidth = 5
            }.Bind(Image.SourceProperty, "EmployeePhoto"),
            new StackLayout
            {
            VerticalOptions = LayoutOptions.Center,
            Padding = new Thickness (20, 0, 20, 0),
            Spacing = 0,
            Children =
            {
            new Label()
            {
                // The "at" and "reports to" rows wrap a fixed prefix label and a bound label in a
                // horizontal stack, and the visibility binding sits on that stack, so the prefix
                // shows or hides together with the value; the "reports to" prefix also requests a
                // minimum width of 120.
                Style = Sage.ContentHeadingLabelStyle,
            LineBreakMode = LineBreakMode.TailTruncation,
            }.Bind(Label.TextProperty, "DisplayName").BindVisible("DisplayName",converter:new Converters.StringNullOrEmptyConverter(true)),
            new Label()
            {
                            Style = Sage.TextStyle,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                }.Bind(Label.TextProperty, "PositionDisplay").BindVisible ("PositionDisplay",converter:new Converters.StringNullOrEmptyConverter(true)),
                    new StackLayout{
                        Orientation = StackOrientation.Horizontal,
                        Padding = 0,
                        Spacing = 0,
                        Children=
                        {
                            new Label()
                            {Text = "at ",
                            Style = Sage.TextStyle,
                            LineBreakMode = LineBreakMode.NoWrap,
                            },
                        new Label()
                            {
                                            Style = Sage.TextStyle,
                                FontAttributes = FontAttributes.Bold,
                                LineBreakMode = LineBreakMode.TailTruncation,
                                }.Bind(Label.TextProperty, "CompanyRuleDescription"),
                            }
                    }.BindVisible("CompanyRuleDescription",converter:new Converters.StringNullOrEmptyConverter(true)),
                    new StackLayout{
                        Orientation = StackOrientation.Horizontal,
                        Padding = 0,
                        Spacing = 0,
                        Children=
                        {
                        new Label()
                            {Text = "reports to ",
                            Style = Sage.TextStyle,
                        LineBreakMode = LineBreakMode.NoWrap,
                        MinimumWidthRequest = 120,
                            },
                        new Label()
                            {
                                            Style = Sage.TextStyle,
                            FontAttributes = FontAttributes.Bold,
                            LineBreakMode = LineBreakMode.TailTruncation,
                            }.Bind(Label.TextProperty, "ReportsToEmployeeDisplay"),
                        }
                    }.BindVisible("ReportsToEmployeeDisplay",converter:new Converters.StringNullOrEmptyConverter(true)),
            }
            }
            }
            };


            // The refresh layout's IsRefreshing and RefreshCommand are bound to IsLoading and
            // RefreshCommand, so both the loading state and the refresh action come from the
            // binding context and not from this page. The inner stack adds 5 units of padding on
            // every side and 10 between the header and the two cards.
            uxRefreshLayout = new Controls.PullToRefreshLayout()
            {
                IsPullToRefreshEnabled = true,
                Content = new ScrollView
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Content = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Padding = new Thickness(5, 5, 5, 5),
                        Spacing = 10,
                        Children ={

                    headerCtn,

                    //PERSONAL DETAILS

                    new Grid{
                    Padding = new Thickness (15, 15, 15, 15),
                    ColumnSpacing = 15,
                    RowSpacing = 15,
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions =
                    {

                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto},
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    },
                        Children =
                    {


                        { new Label {Style = Sage.TitleTextStyle, Text = "Personal Details" }, 0, 2,0, 1 },


                        { new Controls.CaptionText{
                                // Grid children use Add(view, left, top) or Add(view, left, right,
                                // top, bottom): the title's 0, 2, 0, 1 spans both equal-star
                                // columns of row 0, and each field pair then fills columns 0 and 1
                                // of rows 1 to 4. The BirthDate field below is formatted as a
                                // two-digit day, abbreviated month name and four-digit year, with
                                // the month name following the current culture.
                                Caption = "Initial", Reverse=true }.Bind(Controls.CaptionText.TextProperty, "Initials"), 0, 1 },

                        { new Controls.CaptionText {Caption = "First Name", Reverse=true }.Bind(Controls.CaptionText.TextProperty, "FirstName"), 1, 1 },

                        { new Controls.CaptionText {Caption = "Known As", Reverse=true }.Bind(Controls.CaptionText.TextProperty, "KnownAsName"), 0, 2 },

                        { new Controls.CaptionText {Caption = "Surname", Reverse=true }.Bind(Controls.CaptionText.TextProperty, "Surname"), 1, 2 },

                        { new Controls.CaptionText {Caption = "Birth Date", Reverse=true }.Bind(Controls.CaptionText.TextProperty, "BirthDate",stringFormat: "{0:dd MMM yyyy}"), 0, 3 },

                        { new Controls.CaptionText {Caption = "Language", Reverse=true }.Bind(Controls.CaptionText.TextProperty, "LanguageType"), 1, 3 },

                        { new Controls.CaptionText {Caption = "Gender", Reverse=true }.Bind(Controls.CaptionText.TextProperty, "Gender"), 0, 4 },

                        { new Controls.CaptionText {Caption = "Marital Status", Reverse=true }.Bind(Controls.CaptionText.TextProperty, "MaritalStatusType"), 1, 4 },
                    }
                },

                    //CONTACT DETAILS

                    new Grid{
                    Padding = new Thickness (15, 15, 15, 15),
                    ColumnSpacing = 15,
                    RowSpacing = 15,
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions =
                    {

                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(.45, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(.45, GridUnitType.Star) }
                    },
                        Children =
                    {

                        { new Label {Style = Sage.TitleTextStyle, Text = "Contact Details" }, 0, 3,0, 1 },

                        { new Image {Source = Controls.ApolloStyle.ApolloImages.IconPhone, Aspect = Aspect.AspectFit,
                                VerticalOptions = LayoutOptions.Center,
                                HeightRequest = Controls.ApolloStyle.ApolloImageSizes.StandardIcon,
                                WidthRequest = Controls.ApolloStyle.ApolloImageSizes.StandardIcon
                            }, 0, 1 },

                        { new Controls.CaptionText{
                                // The contact grid's star widths of .1, .45 and .45 split the
                                // width left after column spacing into 10, 45 and 45 percent, so
                                // the icon column stays narrow. The phone icon occupies column 0
                                // of row 1 only, which leaves column 0 empty beside the Work and
                                // Fax numbers in row 2.
                                Caption = "Cell", Reverse=true }.Bind(Controls.CaptionText.TextProperty, "CellNumber"), 1, 1 },

                        { new Controls.CaptionText {Caption = "Home", Reverse=true }.Bind(Controls.CaptionText.TextProperty, "HomeNumber"), 2, 1 },

                        { new Controls.CaptionText {Caption = "Work", Reverse=true }.Bind(Controls.CaptionText.TextProperty, "WorkNumber"), 1, 2 },

                        { new Controls.CaptionText {Caption = "Fax", Reverse=true }.Bind(Controls.CaptionText.TextProperty, "Faxnumber"), 2, 2 },


                        { new Image {Source = Controls.ApolloStyle.ApolloImages.IconEmail, Aspect = Aspect.AspectFit,
                        VerticalOptions = LayoutOptions.Center, HeightRequest = Controls.ApolloStyle.ApolloImageSizes.StandardIcon,
                        WidthRequest = Controls.ApolloStyle.ApolloImageSizes.StandardIcon,
                            }, 0, 3 },

                        { new Controls.CaptionText{
                                // Arguments 1, 3, 3, 4 span columns 1 and 2 of row 3, giving the
                                // email address both text columns next to its icon in column 0.
                                Caption = "Email", Reverse=true }.Bind(Controls.CaptionText.TextProperty, "EmailAddress"), 1,3,3,4 },

                    }
                },
                    }
                    }
                }
            }.Bind(Controls.PullToRefreshLayout.IsRefreshingProperty, "IsLoading")
            .Bind(Controls.PullToRefreshLayout.RefreshCommandProperty, "RefreshCommand");


            // Content is set only after the whole tree and its bindings exist, so the page shows
            // the refresh layout and everything nested inside it at once.
            Content = uxRefreshLayout;



        }




    }
}
