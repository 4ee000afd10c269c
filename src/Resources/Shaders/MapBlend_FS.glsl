// One layer pass of ImageProcessing.CreateCompositeTexture: blends the layer (Texture0) over the
// result so far (PrevBuffer), per channel, the way ImageProcessing.BlendMaps does on the processor.
uniform sampler2D PrevBuffer;
uniform sampler2D Texture0;
uniform int RInputChannel;
uniform int GInputChannel;
uniform int BInputChannel;
uniform int AInputChannel;
uniform float LerpValR;
uniform float LerpValG;
uniform float LerpValB;
uniform float LerpValA;
uniform int BlendType;
uniform float BlendBias;
uniform int MultiplyLerpByAlpha;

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
	vec2 uv = gl_TexCoord[0].st;
	vec4 previous = texture2D(PrevBuffer, uv);
	vec4 texel = texture2D(Texture0, uv);
	vec4 layer = vec4(pick(texel, RInputChannel), pick(texel, GInputChannel), pick(texel, BInputChannel), pick(texel, AInputChannel));

	// The bias pulls the opacity up but never hides more than the alphas already do.
	float biasFactor = min(1.0, abs(texel.a - previous.a) + BlendBias);
	vec4 weight = vec4(LerpValR, LerpValG, LerpValB, LerpValA) * biasFactor;
	if (MultiplyLerpByAlpha == 1) weight *= texel.a;

	vec4 target = (BlendType == 1) ? previous * layer : layer;
	gl_FragColor = mix(previous, target, clamp(weight, 0.0, 1.0));
}
