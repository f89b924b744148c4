#ifdef GL_ES
precision highp float;
precision mediump int;
#endif

// uniforms_vec4 is the effect's one constant buffer (pack.py lists what lives where).
// A matrix takes four entries, each one a column of the XNA matrix, so with them as the
// columns of a mat4, v * m is XNA's Vector4.Transform(v, M).
uniform vec4 uniforms_vec4[15];
uniform vec4 posFixup;

attribute vec4 vs_v0; // Position0
attribute vec4 vs_v1; // Normal0
attribute vec4 vs_v2; // TextureCoordinate0
attribute vec4 vs_v3; // BlendWeight0..3: the rows of the instance's world matrix
attribute vec4 vs_v4;
attribute vec4 vs_v5;
attribute vec4 vs_v6;

varying vec4 vTexCoord0;
varying vec4 vWorldPos;
varying vec4 vNormal;

void main()
{
    mat4 world = mat4(uniforms_vec4[0], uniforms_vec4[1], uniforms_vec4[2], uniforms_vec4[3]);
    mat4 view = mat4(uniforms_vec4[4], uniforms_vec4[5], uniforms_vec4[6], uniforms_vec4[7]);
    mat4 projection = mat4(uniforms_vec4[8], uniforms_vec4[9], uniforms_vec4[10], uniforms_vec4[11]);
    // The instance rows as columns: instance * v is v times the instance's XNA matrix.
    mat4 instance = mat4(vs_v3, vs_v4, vs_v5, vs_v6);

    vec4 worldPos = (instance * vec4(vs_v0.xyz, 1.0)) * world;
    vWorldPos = worldPos;
    vNormal = (instance * vec4(vs_v1.xyz, 0.0)) * world;
    vTexCoord0 = vec4(vs_v2.xy, 0.0, 0.0);

    gl_Position = worldPos * view * projection;
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
