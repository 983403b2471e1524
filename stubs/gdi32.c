/* Stand-in for Windows GDI's gdi32.dll, which these machines lack (Mono maps gdi32.dll to
   libgdiplus, which has no DeleteObject). It holds only DeleteObject, which CasperWizard calls to
   release a bitmap handle. It releases nothing and does not read the handle, which on 64-bit Mono
   is a pointer cut to 32 bits; it answers nonzero for a nonzero handle, as GDI does on success. */
int DeleteObject(void *hObject)
{
    return hObject != 0;
}
