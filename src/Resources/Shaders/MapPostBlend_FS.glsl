// The final pass of ImageProcessing.CreateCompositeTexture: the map slot's adjustments on the
// blended result (Texture0), some of them read from the base image (BaseTex). Every adjustment
// at its neutral value (brightness 1, contrast 1, the others 0) leaves the map as it was.
uniform sampler2D Texture0;
uniform sampler2D BaseTex;
uniform vec4 BrightnessAdjust;
uniform vec4 ContrastAdjust;
uniform float HueAdjust;
uniform float SaturationAdjust;
uniform vec4 ColorInversion;
uniform float ShapeInversion;
uniform float FlattenLighting;
uniform vec4 WearThreshold;
uniform vec4 SaturationHighlight;
uniform float AutoTile;
uniform float TexHeight;
uniform int IsNormalMap;

float luminance(vec3 c)
{
	return dot(c, vec3(0.2126, 0.7152, 0.0722));
}

float saturationOf(vec3 c)
{
	float high = max(c.r, max(c.g, c.b));
	float low = min(c.r, min(c.g, c.b));
	return high > 0.0 ? (high - low) / high : 0.0;
}

vec3 rotateHue(vec3 c, float turns)
{
	// Rotation about the grey axis, by turns * 360 degrees.
	float angle = turns * 6.28318530718;
	float cosA = cos(angle);
	float sinA = sin(angle);
	vec3 k = vec3(0.57735026919);
	return c * cosA + cross(k, c) * sinA + k * dot(k, c) * (1.0 - cosA);
}

vec4 sampleResult(vec2 uv)
{
	vec4 c = texture2D(Texture0, uv);
	if (AutoTile > 0.0)
	{
		// Seam fix: near the edges fade toward the image shifted by half, whose edges meet.
		vec2 edge = min(uv, 1.0 - uv);
		float toEdge = 1.0 - smoothstep(0.0, 0.25, min(edge.x, edge.y));
		c = mix(c, texture2D(Texture0, uv + 0.5), toEdge * AutoTile);
	}
	return c;
}

void main()
{
	vec2 uv = gl_TexCoord[0].st;
	vec4 c = sampleResult(uv);
	vec3 base = texture2D(BaseTex, uv).rgb;

	if (FlattenLighting > 0.0)
	{
		// Divides out the large-scale light and shade, measured over a neighbourhood 128 texels wide.
		float radius = 32.0 / max(TexHeight, 1.0);
		vec3 around = vec3(0.0);
		for (int x = -2; x <= 2; x++)
			for (int y = -2; y <= 2; y++)
				around += sampleResult(uv + vec2(float(x), float(y)) * radius).rgb;
		float shade = max(luminance(around / 25.0), 0.02);
		c.rgb = mix(c.rgb, clamp(c.rgb * 0.5 / shade, 0.0, 1.0), FlattenLighting);
	}

	if (HueAdjust != 0.0) c.rgb = rotateHue(c.rgb, HueAdjust);
	if (SaturationAdjust != 0.0) c.rgb = mix(vec3(luminance(c.rgb)), c.rgb, 1.0 + 2.0 * SaturationAdjust);

	// Saturation map: toward the base image's saturation (or its inverse for negative values).
	float baseSaturation = saturationOf(base);
	vec4 highlight = mix(vec4(1.0 - baseSaturation), vec4(baseSaturation), step(0.0, SaturationHighlight));
	c = mix(c, highlight, abs(SaturationHighlight));

	// Wear: where the base image is darker than the threshold the map is worn away.
	c *= clamp((luminance(base) - WearThreshold) * 10.0 + 1.0, 0.0, 1.0);

	c = mix(c, 1.0 - c, ColorInversion);
	if (IsNormalMap == 1) c = mix(c, vec4(1.0 - c.r, 1.0 - c.g, c.b, 1.0 - c.a), ShapeInversion);

	c = (c - 0.5) * ContrastAdjust + 0.5;
	c *= BrightnessAdjust;

	if (IsNormalMap == 1)
	{
		vec3 n = c.rgb * 2.0 - 1.0;
		n.z = max(n.z, 0.0);
		c.rgb = normalize(n + vec3(0.0, 0.0, 1e-4)) * 0.5 + 0.5;
	}
	gl_FragColor = clamp(c, 0.0, 1.0);
}
