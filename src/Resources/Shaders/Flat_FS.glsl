// The 2D view and the map thumbnails: each output channel picks a channel of Material_Diffuse
// (TextureChannel: 0..3 = R, G, B, A; -1 = Blank gives 0; -2 = One gives 1).
uniform sampler2D Material_Diffuse;
uniform int RChannel;
uniform int GChannel;
uniform int BChannel;
uniform int AChannel;

float pick(vec4 texel, int channel)
{
	if (channel == 0) return texel.r;
	if (channel == 1) return texel.g;
	if (channel == 2) return texel.b;
	if (channel == 3) return texel.a;
	if (channel == -2) return 1.0;
	return 0.0;
}

void main()
{
	vec4 texel = texture2D(Material_Diffuse, gl_TexCoord[0].st);
	// A map without an alpha channel (Blank) is shown opaque rather than invisible.
	float alpha = (AChannel == -1) ? 1.0 : pick(texel, AChannel);
	gl_FragColor = vec4(pick(texel, RChannel), pick(texel, GChannel), pick(texel, BChannel), alpha);
}
