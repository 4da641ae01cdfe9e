#!/usr/bin/env python3
# Writes the form .resx files that each form's ComponentResourceManager reads: the strings that
# InitializeComponent reads with GetString and the ImageList streams (imageList1.ImageStream) of the forms
# whose InitializeComponent names images with SetKeyName: each gets as many blank 16x16
# images as it names. The layout and texts that ApplyResources reads are written into the .resx files by
# hand; this script keeps them. Contexer.csproj gives each file its resource name.
# Run from this folder: python3 make-form-resx.py
import base64
import os
import re
import struct

# form (path under src, without .resx) -> number of images in imageList1, or 0 for no ImageList
FORMS = {
	"AddinManagerForm": 0, "ConditionBar": 2, "ConditionPanel": 0, "ContextForm": 0,
	"Diagram/CustomToolbarForm": 0, "DbSettingForm": 0, "EntityForm": 0, "EulaAgreeForm": 0,
	"FilterConditionParts": 1, "FormDesignerPanel": 0, "LicenseForm": 0, "LogMessageBar": 3, "LoginForm": 0,
	"MainForm": 0, "PreferenceForm": 0, "ProductInfo": 0, "ProfileDesigner": 0, "SplashForm": 0,
	"StartupPanel": 0, "TableChartView": 0, "WriteContextDialog": 0,
}

# strings that InitializeComponent reads with GetString, as the code that uses them names them
STRINGS = {
	# OnDefExportButtonClick: "Excel" exports to Excel, the other item XML data ("XMLデータ")
	"PreferenceForm": [("exportComboBox.Items", "Excel"), ("exportComboBox.Items1", "XMLデータ")],
}

HEADER = """<?xml version="1.0" encoding="utf-8"?>
<root>
  <resheader name="resmimetype">
    <value>text/microsoft-resx</value>
  </resheader>
  <resheader name="version">
    <value>2.0</value>
  </resheader>
  <resheader name="reader">
    <value>System.Resources.ResXResourceReader, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</value>
  </resheader>
  <resheader name="writer">
    <value>System.Resources.ResXResourceWriter, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</value>
  </resheader>
"""

WINFORMS = "System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"


def bmp(width, height, bits):
	# A bottom-up BMP file: 24 bits per pixel (black), or 1 bit per pixel (all set, i.e. transparent mask).
	row = ((width * bits + 31) // 32) * 4
	palette = b"\x00\x00\x00\x00\xff\xff\xff\x00" if bits == 1 else b""
	pixels = (b"\xff" if bits == 1 else b"\x00") * row * height
	offset = 14 + 40 + len(palette)
	# biSizeImage stays 0 (allowed for BI_RGB): Mono's ImageListStreamer adds it to the file size.
	info = struct.pack("<IiiHHIIiiII", 40, width, height, 1, bits, 0, 0, 0, 0, 2 if bits == 1 else 0, 0)
	return struct.pack("<2sIHHI", b"BM", offset + len(pixels), 0, 0, offset) + info + palette + pixels


def image_list_data(count, size=16):
	# The image list stream: "MSFt", then run-length pairs (count, byte) of the ILHEAD, the image strip
	# (4 images a row) and its mask.
	rows = (count + 3) // 4
	head = struct.pack("<HHHHHHHIH4h", 0x4C49, 0x101, count, count, 4, size, size, 0xFFFFFFFF, 0x19, -1, -1, -1, -1)
	raw = head + bmp(4 * size, rows * size, 24) + bmp(4 * size, rows * size, 1)
	out = bytearray(b"MSFt")
	i = 0
	while i < len(raw):
		n = 1
		while i + n < len(raw) and raw[i + n] == raw[i] and n < 255:
			n += 1
		out += bytes((n, raw[i]))
		i += n
	return bytes(out)


def text(s):
	data = s.encode("utf-8")
	n = len(data)
	prefix = bytearray()
	while True:
		b = n & 0x7F
		n >>= 7
		prefix.append(b | (0x80 if n else 0))
		if not n:
			return bytes(prefix) + data


def image_list_streamer(count):
	# A BinaryFormatter stream of one System.Windows.Forms.ImageListStreamer whose "Data" member refers to
	# the byte array that follows it.
	data = image_list_data(count)
	return (struct.pack("<biiii", 0, 1, -1, 1, 0)
		+ struct.pack("<bi", 12, 2) + text(WINFORMS)
		+ struct.pack("<bi", 5, 1) + text("System.Windows.Forms.ImageListStreamer") + struct.pack("<i", 1) + text("Data")
		+ bytes((7, 2)) + struct.pack("<i", 2) + struct.pack("<bi", 9, 3)
		+ struct.pack("<bii", 15, 3, len(data)) + bytes((2,)) + data
		+ bytes((11,)))


for form, count in FORMS.items():
	body = HEADER
	for name, value in STRINGS.get(form, []):
		body += '  <data name="%s" xml:space="preserve">\n    <value>%s</value>\n  </data>\n' % (name, value)
	if count:
		value = base64.encodebytes(image_list_streamer(count)).decode("ascii")
		body += ('  <data name="imageList1.ImageStream" mimetype="application/x-microsoft.net.object.binary.base64">\n'
			"    <value>\n" + value + "</value>\n  </data>\n")
	path = os.path.join("..", form + ".resx")
	if os.path.exists(path):
		written = [name for name, _ in STRINGS.get(form, [])] + ["imageList1.ImageStream"]
		with open(path, encoding="utf-8") as f:
			kept = [m.group(0) for m in re.finditer(r'  <data name="([^"]*)".*?</data>\n', f.read(), re.S) if m.group(1) not in written]
		body += "".join(kept)
	with open(path, "w", encoding="utf-8", newline="\n") as f:
		f.write(body + "</root>\n")
