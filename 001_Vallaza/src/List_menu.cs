/*
 * Holds two parallel sets of the same seven string fields, with the second set suffixed _2, so one
 * instance can carry two entries side by side; every value is text, including ids and costs.
 */
namespace Vallaza
{
    public class List_menu
    {
        public string Id { get; set; }
        public string Img_src { get; set; }
        public string Name { get; set; }
        public string Name_items { get; set; }
        public string Cost { get; set; }
        public string Widtch_img { get; set; }
        public string Groups_id { get; set; }

        public string Id_2 { get; set; }
        public string Img_src_2 { get; set; }
        public string Name_2 { get; set; }
        public string Name_items_2 { get; set; }
        public string Cost_2 { get; set; }
        public string Widtch_img_2 { get; set; }
        public string Groups_id_2 { get; set; }
    }
}
