#!/usr/bin/env python3
"""替身环境的设置：在 Data/AppConfig.xml 中写入 节/键=值（文件不存在时新建）。"""
import os, sys
import xml.etree.ElementTree as ET

path = sys.argv[1]
tree = ET.parse(path) if os.path.exists(path) else ET.ElementTree(ET.Element("Configuration"))
root = tree.getroot()
for arg in sys.argv[2:]:
    name, value = arg.split("=", 1)
    section_name, key = name.split("/")
    section = root.find(section_name)
    if section is None:
        section = ET.SubElement(root, section_name)
    setting = next((s for s in section.findall("Setting") if s.get("key") == key), None)
    if setting is None:
        setting = ET.SubElement(section, "Setting", key=key)
    setting.set("value", value)
tree.write(path, encoding="utf-8", xml_declaration=True)
