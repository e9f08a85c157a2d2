/* Stand-in for Windows GDI's GetPixel (gdi32.dll), which Mono lacks.
 * Under Mono, Graphics.GetHdc() hands out libgdiplus's graphics object, whose first
 * members are its backend and its cairo context; the pixel is read from the X window
 * behind that context and returned as 0x00BBGGRR, or CLR_INVALID when it can't be read. */
#include <cairo.h>
#include <cairo-xlib.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

#define CLR_INVALID 0xFFFFFFFF

typedef struct {
	int backend;
	cairo_t *ct;
} GpGraphicsHead;

unsigned int GetPixel(GpGraphicsHead *hdc, int x, int y)
{
	cairo_surface_t *surface;
	XImage *image;
	unsigned long pixel;

	if (hdc == NULL || hdc->ct == NULL)
		return CLR_INVALID;
	surface = cairo_get_target(hdc->ct);
	if (cairo_surface_get_type(surface) != CAIRO_SURFACE_TYPE_XLIB ||
		x < 0 || y < 0 || x >= cairo_xlib_surface_get_width(surface) ||
		y >= cairo_xlib_surface_get_height(surface))
		return CLR_INVALID;
	cairo_surface_flush(surface);
	image = XGetImage(cairo_xlib_surface_get_display(surface),
		cairo_xlib_surface_get_drawable(surface), x, y, 1, 1, AllPlanes, ZPixmap);
	if (image == NULL)
		return CLR_INVALID;
	pixel = XGetPixel(image, 0, 0);
	XDestroyImage(image);
	/* The X pixel is 0xRRGGBB on a true-colour visual. */
	return ((pixel >> 16) & 0xFF) | (pixel & 0xFF00) | ((pixel & 0xFF) << 16);
}
