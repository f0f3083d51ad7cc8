/// <summary>
/// Robert Penner's easing equations: t = time, b = start, c = change, d = duration
/// </summary>
public static class Easing
{
	public static float easeInOutQuad(float t, float b, float c, float d) {
		// t is now in half-durations: it accelerates below 1 and decelerates from 1 to 2.
		t /= d / 2;
		if (t < 1) return c / 2 * t * t + b;
		t--;
		return -c / 2 * (t * (t - 2) - 1) + b;
	}

	public static float easeOutQuad(float t, float b, float c, float d) {
		t /= d;
		return -c * t * (t - 2) + b;
	}

	public static float easeOutQuart(float t, float b, float c, float d) {
		// t runs from -1 to 0, so t = d returns exactly b + c.
		t = t / d - 1;
		return -c * (t * t * t * t - 1) + b;
	}
}
