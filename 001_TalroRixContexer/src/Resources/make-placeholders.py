#!/usr/bin/env python3
# Writes the blank placeholder images that Properties/Resources.resx and Canvas/ImageResource.resx name
# (one per resource): a transparent PNG for each image and an ICO for each icon, 16x16 unless the name
# gives a size. The canvas images go into the Canvas folder.
# Run from this folder: python3 make-placeholders.py
import os
import re
import struct
import zlib

ICONS = ["AppIcon", "HelpIcon", "WindowsForm_817"]

IMAGES = """
AddExistingItem AddMark AddNodefromFile_354 AlignObjectsBottomHS AlignObjectsCenteredHorizontalHS
AlignObjectsCenteredVerticalHS AlignObjectsLeftHS AlignObjectsRightHS AlignObjectsTopHS
AlignTableCellMiddleCenterHS AlignTableCellMiddleLeftJustHS AlignTableCellMiddleRightHS
ApplicationPage_AddItem BringToFrontHS Button_668 ControlIcon_16xLG Copy Delete Edit_UndoHS
FilteredObject_13400_16x Folder_6221 Help_16xLG_color IFrame_5767 Image_16x LineArrow_16x NewConstant
NewWindow NewWindow_6277 Open OpenFileFromProject_16x OpenFolder_16x Paste Rename Save SendToBackHS
SortAscending SortDescending SplitScreenHorizontally SplitScreenHorizontally_12972
SplitScreenVertically_12973 SyncArrow_16x Table Table_748 TextBoxWatermark_16x_32 Timer_16x
User_noHalo_16x WindowsForm_817_16x WritetoDatabase action_Cancel_16xLG arrow_Down_16xLG
arrow_Sync_16xLG arrow_Up_16xLG checkbox_16xLG gear_16xLG refresh_16xLG
ウィザード エンティティ コマンド コンテキスト シート データ再構築 ナビゲーション メニュー 区分リスト 書き出し
画面再描画 詳細定義 読込み 連携_補助 連携_転記 連携_限定 項目一覧
""".split()

CANVAS_IMAGES = """
ActorButton ArcSegment_16x ArrowBothButton ArrowButton AssociationRelationship_16x Calendar_16x CallOutButton
CalvarixFunctionButton CalvarixInfoButton CalvarixMonoButton CalvarixPlaceButton CheckBox_16x CircleButton
ComboBoxItem_16x Cursor_16x CurveLineButton DatabaseButton Document_16x Document_16x1 FreeLinesButton Group_16x
Image_16x LabelButton LineButton ListBox_16x_32 ListBox_16x_321 NumericListBox_16x PreviewWebTab_16x
ProgressBar_16x RadioButton_16x RectButton RoundBoxButton TextBox_16x Textarea_16x WebApplication_16x
""".split()


def size_of(name):
	# "_16x", "_16xLG", "_16x_32" (32 bit colour) and no size at all all mean 16x16; "_NNxMM" gives both.
	m = re.search(r"_(\d+)x(\d+)(?:$|_)", name)
	if m:
		return int(m.group(1)), int(m.group(2))
	m = re.search(r"_(\d+)x(?:$|[A-Z_])", name)
	if m:
		return int(m.group(1)), int(m.group(1))
	return 16, 16


def png(width, height):
	raw = b"".join(b"\x00" + b"\x00\x00\x00\x00" * width for _ in range(height))

	def chunk(kind, data):
		return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data) & 0xFFFFFFFF)

	return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", width, height, 8, 6, 0, 0, 0))
		+ chunk(b"IDAT", zlib.compress(raw, 9)) + chunk(b"IEND", b""))


def ico(width, height):
	# One 32-bit BMP image (XOR bitmap of transparent pixels plus an all-transparent AND mask).
	mask_row = ((width + 31) // 32) * 4
	bitmap = (struct.pack("<IiiHHIIiiII", 40, width, height * 2, 1, 32, 0, 0, 0, 0, 0, 0)
		+ b"\x00\x00\x00\x00" * width * height + b"\xff" * mask_row * height)
	header = struct.pack("<HHH", 0, 1, 1)
	entry = struct.pack("<BBBBHHII", width % 256, height % 256, 0, 0, 1, 32, len(bitmap), 6 + 16)
	return header + entry + bitmap


for name in IMAGES:
	with open(name + ".png", "wb") as f:
		f.write(png(*size_of(name)))
os.makedirs("Canvas", exist_ok=True)
for name in CANVAS_IMAGES:
	with open(os.path.join("Canvas", name + ".png"), "wb") as f:
		f.write(png(*size_of(name)))
for name in ICONS:
	with open(name + ".ico", "wb") as f:
		f.write(ico(*size_of(name)))
