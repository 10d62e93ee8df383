/*
 * Signature for carousel callbacks taking a sender and CarouselEventArgs.
 */
namespace TordaNia {
    public delegate void CarouselEventHandler(object sender, CarouselEventArgs args);
}
