#!/usr/bin/env python3
"""Writes the blank placeholder content of the game (the original art is not part of the project)
into 002_GameSample/Content as MonoGame .xnb files: 1x1 transparent textures, models with one bone
and no meshes, silent sounds and songs (with a silent .ogg made by oggenc from Debian's
vorbis-tools), and the stand-ins' light rigs, scene environments, skinned models and video."""
import os, struct, subprocess, sys

OUT = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', '002_GameSample', 'Content')

def s7(n):
    out = b''
    while n >= 0x80:
        out += bytes([(n & 0x7F) | 0x80]); n >>= 7
    return out + bytes([n])

def string(text):
    raw = text.encode('utf-8')
    return s7(len(raw)) + raw

def xnb(name, readers, body):
    """readers: reader type names, the first one reads the asset; body: the asset's data."""
    content = s7(len(readers)) + b''.join(string(r) + struct.pack('<i', 0) for r in readers)
    content += s7(0) + s7(1) + body
    data = b'XNBd' + bytes([5, 0]) + struct.pack('<I', 10 + len(content)) + content
    path = os.path.join(OUT, name + '.xnb')
    os.makedirs(os.path.dirname(path), exist_ok=True)
    open(path, 'wb').write(data)

R = 'Microsoft.Xna.Framework.Content.'

def texture(name, width=1, height=1):
    """Transparent. The menus lay out text by the size of some pictures, so those get a size."""
    xnb(name, [R + 'Texture2DReader'], struct.pack('<iIIII', 0, width, height, 1, 4 * width * height) + bytes(4 * width * height))

def model(name):
    identity = struct.pack('<16f', *[1.0 if i % 5 == 0 else 0.0 for i in range(16)])
    body = struct.pack('<I', 1) + s7(2) + string('Root') + identity
    body += bytes([0]) + struct.pack('<I', 0)          # the bone has no parent and no children
    body += struct.pack('<I', 0) + bytes([1]) + s7(0)  # no meshes, root bone 0, no tag
    xnb(name, [R + 'ModelReader', R + 'StringReader'], body)

def sound(name):
    rate, seconds = 22050, 0.1
    fmt = struct.pack('<HHIIHHH', 1, 1, rate, rate * 2, 2, 16, 0)
    data = bytes(int(rate * seconds) * 2)
    xnb(name, [R + 'SoundEffectReader'],
        struct.pack('<i', len(fmt)) + fmt + struct.pack('<i', len(data)) + data + struct.pack('<iii', 0, 0, int(seconds * 1000)))

def song(name, seconds=30):
    ogg = os.path.join(OUT, name + '.ogg')
    os.makedirs(os.path.dirname(ogg), exist_ok=True)
    subprocess.run(['oggenc', '-Q', '-r', '-B', '16', '-C', '1', '-R', '22050', '-o', ogg, '-'],
                   input=bytes(22050 * 2 * seconds), check=True)
    xnb(name, [R + 'SongReader', R + 'Int32Reader'],
        string(os.path.basename(ogg)) + s7(2) + struct.pack('<i', seconds * 1000))

def empty(name, reader):
    xnb(name, [reader], b'')

def skinned(name, bones, clips):
    body = struct.pack('<i', len(bones)) + b''.join(string(b) for b in bones)
    body += struct.pack('<i', len(clips)) + b''.join(string(c) + struct.pack('<f', t) for c, t in clips)
    xnb(name, ['SgMotion.SkinnedModelReader, Stubs'], body)

def main():
    letters = [chr(c) for c in range(ord('a'), ord('z') + 1)]
    texture('menu/options_background', 800, 400)
    texture('menu/option_background', 400, 60)
    for t in ['menu/buttons/xboxControllerButtonA', 'menu/buttons/xboxControllerButtonB', 'menu/tick']:
        texture(t, 64, 64)
    for t in ['menu/male_icon', 'menu/female_icon']:
        texture(t, 128, 128)
    for t in ['menu/menu_bg2', 'menu/menu_bg', 'menu/sysatec', 'menu/screen_mahjong', 'menu/screen_words',
              'menu/screen_memory', 'menu/screen_anagrams', 'menu/screen_sequence', 'menu/screen_zombies'] \
            + ['Words/' + c for c in letters] + ['Mahjong/t%d' % i for i in range(1, 33)]:
        texture(t)
    for m in ['Blocks/BlockA', 'Blocks/BlockB', 'Blocks/BlockX', 'Blocks/BlockY', 'Level/level_Memory',
              'Level/level_memory', 'Level/level_tennis', 'Words/level', 'Mahjong/box', 'Mahjong/arrow1',
              'Mahjong/arrow2', 'Mahjong/marker1', 'Mahjong/marker2', 'Emoticons/Block', 'Emoticons/Block_c',
              'Emoticons/Block_e', 'Emoticons/Block_i', 'Emoticons/Block_l', 'Emoticons/Block_L_',
              'Emoticons/Block_o', 'Emoticons/Block_p', 'Items/racket/racket', 'Items/TennisBall/tennis_ball'] \
            + ['Words/letter' + c for c in letters] + ['Mahjong/tile%d' % i for i in range(1, 33)]:
        model(m)
    for s in ['menu/selection', 'Emoticons/match', 'Emoticons/turn', 'Items/Racket/hit', 'Items/Racket/ground']:
        sound(s)
    for s in ['Music/Happy Alley', 'Music/Peppy Pepe', 'Music/Feelin Good']:
        song(s)
    for e in ['Level/Memory_environment', 'Level/Mahjong_environment', 'Level/Tennis_environment']:
        empty(e, 'SynapseGaming.LightingSystem.Core.SceneEnvironmentReader, Stubs')
    empty('Level/Memory_Light_Rig', 'SynapseGaming.LightingSystem.Lights.LightRigReader, Stubs')
    bones = ['body_bone_1', 'body_bone_2', 'left_hand_root', 'left_hand_bone_1', 'left_hand_bone_2',
             'left_wrist_bone', 'left_wrist_root', 'right_hand_root', 'right_hand_bone_1', 'right_hand_bone_2',
             'right_wrist_bone', 'right_wrist_root', 'head_root', 'head_bone']
    clips = [('idle', 1.0), ('run', 0.6), ('serve', 1.2)] + \
            [('strike_%s_%s' % (side, height), 0.8) for side in ('right', 'left') for height in ('high', 'middle', 'low')]
    skinned('Characters/girl', bones, clips)
    skinned('Characters/guy/guy', bones, clips)
    xnb('menu/video', ['Microsoft.Xna.Framework.Media.VideoPlaceholderReader, GameSample'],
        struct.pack('<fii', 5.0, 1280, 720))

if __name__ == '__main__':
    main()
