/*
 * Holds one image id together with its WPF image source.
 */
using System.Windows.Media;

namespace zenvaRex {
    public class InstImage {
        public int imageId { get; set; }
        public ImageSource imageSource { get; set; }
    }
}
