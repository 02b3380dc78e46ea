// Stand-in for ShareWebCtrl.Models.GroupedListItem (outside code that can't be had):
// only what MellavelFunc uses, a list item with a text, a value and the group it heads.
namespace ShareWebCtrl.Models {
    public class GroupedListItem {
        public string Text { get; set; }
        public string Value { get; set; }
        public string Group { get; set; }

        public GroupedListItem() {
        }

        public GroupedListItem(string text, string value) {
            Text = text;
            Value = value;
        }
    }
}
