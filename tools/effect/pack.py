#!/usr/bin/env python3
"""Packs InstancedModel.vert/.frag into Content/InstancedModel.xnb.

Run from anywhere:  python3 tools/effect/pack.py
(writes <repo>/Content/InstancedModel.xnb; nothing but the standard library needed).

The GLSL is hand written for MonoGame's OpenGL backend (no effect compiler runs here).
The file is an XNB holding one EffectReader object, which is MonoGame's MGFX effect
(version 10, profile 0 = OpenGL): constant buffers, shaders, parameters, techniques.

Parameters and where the shaders read them, in the one constant buffer `uniforms_vec4`
(vec4 entries; a matrix takes four, each a column of the XNA matrix):
    World        0-3      View  4-7      Projection  8-11
    cameraPosition 12.xyz (also the light's place)
    AmbientLight 13       DiffuseLight 14.x   SpecularPow 14.y
    SpecularIntensity 14.z                    RenderStyle 14.w
Texture is sampler ps_s0. NormMapTexture and the light struct {position, falloff,
range, color} exist so the game can set them; MonoGame never uploads struct members
and the shading does not use the normal map. The shading is ambient + diffuse times the
texture, plus a white specular highlight, all from a light at the camera. The instance's world matrix comes in
vertex attributes BlendWeight0..3 (vs_v3..vs_v6). Technique: HardwareInstancing.
"""
import os
import struct
import zlib

HERE = os.path.dirname(os.path.abspath(__file__))
OUT = os.path.join(HERE, '..', '..', 'Content', 'InstancedModel.xnb')

# EffectParameterClass / EffectParameterType / VertexElementUsage values
SCALAR, VECTOR, MATRIX, OBJECT, STRUCT = range(5)
VOID, SINGLE, TEXTURE2D = 0, 3, 7
POSITION, TEXCOORD, NORMAL, BLENDWEIGHT = 0, 2, 3, 7

CBUFFER = 'uniforms_vec4'
CBUFFER_VEC4S = 15


def string(s):
    data = s.encode('utf-8')
    out = bytearray()
    n = len(data)
    while True:
        out.append((n & 0x7F) | (0x80 if n > 0x7F else 0))
        n >>= 7
        if n == 0:
            break
    return bytes(out) + data


def param(cls, typ, name, rows=0, cols=0, members=(), start=None):
    """start: the parameter's starting value (zeros when not given)."""
    out = struct.pack('<BB', cls, typ) + string(name) + string('') + struct.pack('<i', 0)
    out += struct.pack('<BB', rows, cols)
    out += struct.pack('<i', 0)  # elements
    out += struct.pack('<i', len(members)) + b''.join(members)
    if not members and typ == SINGLE:
        out += struct.pack('<%df' % (rows * cols), *(start or [0.0] * (rows * cols)))
    return out


# The values GeometricPrimitive's settings start with, which its setters skip writing again:
# AmbientColor and LightColor Color.Gray, DiffusePower 6 and SpecularIntensity 10 (tenths),
# SpecularPow 15, RenderStyle 0.
GRAY = [128 / 255.0] * 3 + [1.0]


# (parameter, constant buffer byte offset or None)
PARAMS = [
    (param(MATRIX, SINGLE, 'World', 4, 4), 0),
    (param(MATRIX, SINGLE, 'View', 4, 4), 4 * 16),
    (param(MATRIX, SINGLE, 'Projection', 4, 4), 8 * 16),
    (param(VECTOR, SINGLE, 'cameraPosition', 1, 3), 12 * 16),
    (param(STRUCT, VOID, 'light', members=[
        param(VECTOR, SINGLE, 'position', 1, 4),
        param(SCALAR, SINGLE, 'falloff', 1, 1),
        param(SCALAR, SINGLE, 'range', 1, 1),
        param(VECTOR, SINGLE, 'color', 1, 4, start=GRAY)]), None),
    (param(OBJECT, TEXTURE2D, 'Texture'), None),
    (param(OBJECT, TEXTURE2D, 'NormMapTexture'), None),
    (param(SCALAR, SINGLE, 'RenderStyle', 1, 1), 14 * 16 + 12),
    (param(SCALAR, SINGLE, 'SpecularPow', 1, 1, start=[15.0]), 14 * 16 + 4),
    (param(SCALAR, SINGLE, 'SpecularIntensity', 1, 1, start=[1.0]), 14 * 16 + 8),
    (param(SCALAR, SINGLE, 'DiffuseLight', 1, 1, start=[0.6]), 14 * 16),
    (param(VECTOR, SINGLE, 'AmbientLight', 1, 4, start=GRAY), 13 * 16),
]
TEXTURE_PARAM = 5


def shader(is_vertex, path, samplers=(), attributes=()):
    code = open(os.path.join(HERE, path), 'rb').read()
    out = struct.pack('<?i', is_vertex, len(code)) + code
    out += struct.pack('<B', len(samplers))
    for slot, name, index in samplers:
        # 2D sampler, texture slot, sampler slot, no state of its own
        out += struct.pack('<BBB?', 0, slot, slot, False) + string(name) + struct.pack('<B', index)
    out += struct.pack('<BB', 1, 0)  # uses constant buffer 0
    out += struct.pack('<B', len(attributes))
    for name, usage, index in attributes:
        out += string(name) + struct.pack('<BBh', usage, index, 0)
    return out


def effect():
    body = struct.pack('<i', 1) + string(CBUFFER) + struct.pack('<h', CBUFFER_VEC4S * 16)
    used = [(i, off) for i, (_, off) in enumerate(PARAMS) if off is not None]
    body += struct.pack('<i', len(used))
    for i, off in used:
        body += struct.pack('<iH', i, off)

    body += struct.pack('<i', 2)
    body += shader(True, 'InstancedModel.vert', attributes=[
        ('vs_v0', POSITION, 0), ('vs_v1', NORMAL, 0), ('vs_v2', TEXCOORD, 0),
        ('vs_v3', BLENDWEIGHT, 0), ('vs_v4', BLENDWEIGHT, 1),
        ('vs_v5', BLENDWEIGHT, 2), ('vs_v6', BLENDWEIGHT, 3)])
    body += shader(False, 'InstancedModel.frag', samplers=[(0, 'ps_s0', TEXTURE_PARAM)])

    body += struct.pack('<i', len(PARAMS)) + b''.join(p for p, _ in PARAMS)

    # one technique, one pass: vertex shader 0, pixel shader 1, no render states
    body += struct.pack('<i', 1) + string('HardwareInstancing') + struct.pack('<i', 0)
    body += struct.pack('<i', 1) + string('') + struct.pack('<iii???', 0, 0, 1, False, False, False)
    body += b'MGFX'

    key = zlib.crc32(body) & 0x7FFFFFFF
    return b'MGFX' + struct.pack('<BBi', 10, 0, key) + body


def xnb(payload):
    reader = 'Microsoft.Xna.Framework.Content.EffectReader, Microsoft.Xna.Framework.Graphics, ' \
             'Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553'
    content = b'\x01' + string(reader) + struct.pack('<i', 0) + b'\x00'  # 1 reader, no shared
    content += b'\x01' + struct.pack('<i', len(payload)) + payload       # object of reader 1
    return b'XNBd' + struct.pack('<BBi', 5, 0, 10 + len(content)) + content


if __name__ == '__main__':
    data = xnb(effect())
    os.makedirs(os.path.dirname(OUT), exist_ok=True)
    with open(OUT, 'wb') as f:
        f.write(data)
    print('wrote %s (%d bytes)' % (os.path.normpath(OUT), len(data)))
