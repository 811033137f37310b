using System.Collections.Generic;
using System.ComponentModel;
using SQLite;

namespace Vallaza
{
    /// <summary>
    /// A top-level catalogue category, stored in the "categories" table. Children arrive with the
    /// server's reply and are stored in their own table, so they are no column here.
    /// </summary>
    [Table("categories")]
    public class Categories
    {
        public int Id { get; set; }
        public int Parent_id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public string Image { get; set; }

        [Ignore]
        public List<Categories_children> Children { get; set; }
    }

    /// <summary>
    /// A child category, stored in the "categories_children" table as received. Active is "True"
    /// for the chip chosen in the product list, whose look follows it.
    /// </summary>
    [Table("categories_children")]
    public class Categories_children : INotifyPropertyChanged
    {
        string active;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Id { get; set; }
        public int Parent_id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public string Image { get; set; }
        public string Active
        {
            get => active;
            set
            {
                active = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Active)));
            }
        }
    }
}
