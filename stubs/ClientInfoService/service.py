#!/usr/bin/env python3
"""Stand-in for the client-information SOAP web service that UninstallMsg reports to.

Serves the WSDL at URL?wsdl / URL?WSDL and answers the SOAP call updateClientInfo(xml), posted as
text/xml as SOAP 1.1 asks (another content type gets 415 Unsupported Media Type):
the nine fields of the <root> xml it receives are appended, one JSON object a line, to the
record file, and the return value is <root><header><status/><message/></header></root>.

    python3 service.py PORT RECORD_FILE      (PORT 0 picks a free port)
The first line printed is the service URL.
"""
import json, sys, xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape

NS = "http://service.webservice.finance.dalrono.com"
PATH = "/services/ClientInfoService"
FIELDS = ["bcode", "company", "ctaxno", "deviceno", "clientversion", "clientstate",
          "autogather", "lastsenddate", "gathermemo"]

WSDL = """<?xml version="1.0" encoding="utf-8"?>
<wsdl:definitions xmlns:wsdl="http://schemas.xmlsoap.org/wsdl/" xmlns:soap="http://schemas.xmlsoap.org/wsdl/soap/"
    xmlns:xsd="http://www.w3.org/2001/XMLSchema" xmlns:tns="{ns}" targetNamespace="{ns}">
  <wsdl:types>
    <xsd:schema targetNamespace="{ns}" elementFormDefault="unqualified">
      <xsd:element name="updateClientInfo"><xsd:complexType><xsd:sequence>
        <xsd:element name="xml" type="xsd:string" minOccurs="0"/></xsd:sequence></xsd:complexType></xsd:element>
      <xsd:element name="updateClientInfoResponse"><xsd:complexType><xsd:sequence>
        <xsd:element name="return" type="xsd:string" minOccurs="0"/></xsd:sequence></xsd:complexType></xsd:element>
    </xsd:schema>
  </wsdl:types>
  <wsdl:message name="updateClientInfoRequest"><wsdl:part name="parameters" element="tns:updateClientInfo"/></wsdl:message>
  <wsdl:message name="updateClientInfoResponse"><wsdl:part name="parameters" element="tns:updateClientInfoResponse"/></wsdl:message>
  <wsdl:portType name="ClientInfoServicePortType">
    <wsdl:operation name="updateClientInfo">
      <wsdl:input message="tns:updateClientInfoRequest"/><wsdl:output message="tns:updateClientInfoResponse"/>
    </wsdl:operation>
  </wsdl:portType>
  <wsdl:binding name="ClientInfoServiceSoapBinding" type="tns:ClientInfoServicePortType">
    <soap:binding style="document" transport="http://schemas.xmlsoap.org/soap/http"/>
    <wsdl:operation name="updateClientInfo"><soap:operation soapAction=""/>
      <wsdl:input><soap:body use="literal"/></wsdl:input><wsdl:output><soap:body use="literal"/></wsdl:output>
    </wsdl:operation>
  </wsdl:binding>
  <wsdl:service name="ClientInfoService">
    <wsdl:port name="ClientInfoServiceHttpPort" binding="tns:ClientInfoServiceSoapBinding">
      <soap:address location="{url}"/></wsdl:port>
  </wsdl:service>
</wsdl:definitions>
"""


def local(tag):
    return tag.rsplit("}", 1)[-1]


class Handler(BaseHTTPRequestHandler):
    def send(self, code, body, ctype="text/xml; charset=utf-8"):
        data = body.encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        path, _, query = self.path.partition("?")
        if path == PATH and query.lower() == "wsdl":
            self.send(200, WSDL.format(ns=NS, url=self.server.url))
        else:
            self.send(404, "not found", "text/plain")

    def do_POST(self):
        if self.path.partition("?")[0] != PATH:
            return self.send(404, "not found", "text/plain")
        if not self.headers.get("Content-Type", "").lower().startswith("text/xml"):
            return self.send(415, "SOAP 1.1 takes text/xml", "text/plain")
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        try:
            call = next(e for e in ET.fromstring(body).iter() if local(e.tag) == "updateClientInfo")
            payload = next(c for c in call if local(c.tag) == "xml").text or ""
            root = ET.fromstring(payload.encode("utf-8"))
            fields = {f: (root.findtext(f) or "") for f in FIELDS}
            missing = [f for f in FIELDS if root.find(f) is None]
            with open(self.server.record, "a", encoding="utf-8") as out:
                out.write(json.dumps(fields, ensure_ascii=False) + "\n")
            status, message = ("201", "缺少字段: " + ",".join(missing)) if missing else ("200", "成功")
        except (ET.ParseError, StopIteration) as e:
            status, message = "500", "报文错误: %s" % e
        answer = "<root><header><status>%s</status><message>%s</message></header></root>" % (status, escape(message))
        self.send(200, '<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/">'
                       '<soap:Body><ns:updateClientInfoResponse xmlns:ns="%s"><return>%s</return></ns:updateClientInfoResponse>'
                       '</soap:Body></soap:Envelope>' % (NS, escape(answer)))

    def log_message(self, fmt, *args):
        sys.stderr.write("ClientInfoService: " + fmt % args + "\n")


def main():
    port, record = int(sys.argv[1]), sys.argv[2]
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    server.record = record
    server.url = "http://127.0.0.1:%d%s" % (server.server_address[1], PATH)
    print(server.url, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
