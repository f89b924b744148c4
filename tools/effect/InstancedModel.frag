#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif

uniform vec4 uniforms_vec4[15];
uniform sampler2D ps_s0; // Texture

varying vec4 vTexCoord0;
varying vec4 vWorldPos;
varying vec4 vNormal;

void main()
{
    vec3 cameraPosition = uniforms_vec4[12].xyz;
    vec4 ambient = uniforms_vec4[13];
    float diffusePower = uniforms_vec4[14].x;
    float specularPow = uniforms_vec4[14].y;
    float specularIntensity = uniforms_vec4[14].z;

    // The light sits at the camera (GeometricPrimitive moves it there on every draw), so the
    // view direction is the light's and so is the halfway vector of the highlight.
    vec3 n = normalize(vNormal.xyz);
    vec3 l = normalize(cameraPosition - vWorldPos.xyz);
    float facing = max(dot(n, l), 0.0);
    float diffuse = facing * diffusePower;
    float specular = pow(facing, specularPow) * specularIntensity;

    vec4 tex = texture2D(ps_s0, vTexCoord0.xy);
    gl_FragColor = vec4(tex.rgb * clamp(ambient.rgb + vec3(diffuse), 0.0, 1.0) + vec3(specular), tex.a);
}
